/*
 * Turns a lambda such as () => obj.field into a handle that reads and writes that field or
 * property later. The constructor parses the expression tree once, evaluating the owning object
 * into Target and keeping the MemberInfo. Get and Set then act on that member of the stored
 * Target, passing through DelegateEx.Convert when the lambda body was a conversion.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Melvezo
{
	public class MemberDesignator
	{
		public MemberInfo MemberInfo;
		public Type MemberType;
		public object Target;
		public bool IsConcreteDelegate;
		// Factory -----------------------------------------------------
		public static MemberDesignator<T> Create<T>(Expression<Func<T>> exp)
		{
			return new MemberDesignator<T>(exp);
		}
	}
	public class MemberDesignator<T> : MemberDesignator
	{
		public MemberDesignator(Expression<Func<T>> exp)
		{
			Parse(exp);
		}
		public T Get()
		{
			if(IsConcreteDelegate)
			{
				object d = MemberInfo.GetValue(Target);
				return DelegateEx.Convert<T>(d);
			}
			return (T)MemberInfo.GetValue(Target);
		}
		public void Set(T value)
		{
			if(IsConcreteDelegate)
			{
				object d = DelegateEx.Convert(MemberType,value);
				MemberInfo.SetValue(Target,d);
				return;
			}
			MemberInfo.SetValue(Target,value);
		}
		// Operator -----------------------------------------------------
		public static implicit operator T(MemberDesignator<T> d)
		{
			return d.Get();
		}
		// Implementation -----------------------------------------------------
		private void Parse(Expression<Func<T>> exp)
		{
			Expression lambdaExp = exp.Body;
			// Only a direct member access, or a conversion wrapping a method call, is accepted;
			// any other body, such as a constant or arithmetic, throws.
			if(lambdaExp.NodeType == ExpressionType.MemberAccess)
				SetExpression(lambdaExp as MemberExpression);
			else if(lambdaExp.NodeType == ExpressionType.Convert)
				ParseConvert(lambdaExp);
			else
				throw new Exception("Invalid Expression: " + lambdaExp.NodeType);
		}
		private void ParseConvert(Expression exp01)
		{
			UnaryExpression exp02 = exp01 as UnaryExpression;
			Expression exp03 = exp02.Operand;
			if(exp03.NodeType != ExpressionType.Call)
				throw new Exception("Invalid Expression");
			MethodCallExpression exp04 = exp03 as MethodCallExpression;
			// The member is taken from the call's second argument. IsConcreteDelegate then routes
			// Get and Set through DelegateEx.Convert.
			SetExpression(exp04.Arguments[1] as MemberExpression);
			IsConcreteDelegate = true;
		}
		private void SetExpression(MemberExpression exp)
		{
			MemberInfo = exp.Member;
			MemberType = MemberInfo.GetFieldOrPropertyType();
			// The owner is evaluated here, once. A null Expression means a static member, so
			// Target stays null.
			Target = exp.Expression == null ? null : Evaluate(exp.Expression);
		}
		private object Evaluate(Expression e)
		{
			MemberExpression me = e as MemberExpression;
			if(me != null)
			{
				// Walks the owner chain inward: for () => a.b.c it reads a, then b on it. Captured
				// locals arrive as a ConstantExpression holding the closure object.
				object o = Evaluate(me.Expression);
				return me.Member.GetValue(o);
			}
			if (e is ConstantExpression)
				return (e as ConstantExpression).Value;
			throw new Exception("Evaluation failed.");
		}
	}
}
