// Stand-in for DOTween (Demigiant): Sequence, tweens placed on one timeline (Append after the previous ones, Join beside the last appended, Insert at a time) and run as one tween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		private readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
		private readonly HashSet<Tween> reached = new HashSet<Tween>();
		private float lastAppendAt;

		internal Sequence()
		{
		}

		public Sequence Append(Tween tween)
		{
			lastAppendAt = Length;
			return Insert(lastAppendAt, tween);
		}

		public Sequence Join(Tween tween)
		{
			return Insert(lastAppendAt, tween);
		}

		public Sequence Insert(float atPosition, Tween tween)
		{
			// the sequence drives it from now on
			DOTween.running.Remove(tween);
			items.Add(new KeyValuePair<float, Tween>(atPosition, tween));
			return this;
		}

		internal override float Length
		{
			get
			{
				var length = 0f;
				foreach (var item in items)
					length = Mathf.Max(length, item.Key + item.Value.Duration());
				return length;
			}
		}

		internal override void Begin()
		{
		}

		internal override void Apply(float position)
		{
			var time = position * Length;
			foreach (var item in items)
			{
				if (time < item.Key && !reached.Contains(item.Value))
					continue;
				reached.Add(item.Value);
				item.Value.Goto(time - item.Key);
			}
		}
	}
}
