// Stand-in for the Spine runtime (Esoteric Software): BoneData (setup pose) and Bone (local pose and the 2D world transform computed from its parents).
using UnityEngine;

namespace Spine
{
	public class BoneData
	{
		public int Index { get; private set; }
		public string Name { get; private set; }
		public BoneData Parent { get; private set; }
		public float X, Y, Rotation, ScaleX = 1, ScaleY = 1;
	}

	public class Bone
	{
		public float X, Y, Rotation, ScaleX, ScaleY;
		private float a = 1, b, c, d = 1, worldX, worldY;

		internal Bone(BoneData data, Skeleton skeleton, Bone parent)
		{
			Data = data;
			Skeleton = skeleton;
			Parent = parent;
			SetToSetupPose();
		}

		public BoneData Data { get; private set; }
		public Skeleton Skeleton { get; private set; }
		public Bone Parent { get; private set; }

		public void SetToSetupPose()
		{
			X = Data.X;
			Y = Data.Y;
			Rotation = Data.Rotation;
			ScaleX = Data.ScaleX;
			ScaleY = Data.ScaleY;
		}

		// parents first: Skeleton keeps bones in that order
		internal void UpdateWorldTransform()
		{
			// Unlike Spine, there is no shear, no transform mode and no skeleton X/Y offset here,
			// so every bone takes its parent's full rotation and scale.
			var radians = Rotation * Mathf.Deg2Rad;
			var cos = Mathf.Cos(radians);
			var sin = Mathf.Sin(radians);
			float la = cos * ScaleX, lb = -sin * ScaleY, lc = sin * ScaleX, ld = cos * ScaleY;
			if (Parent == null)
			{
				float sx = Skeleton.ScaleX, sy = Skeleton.ScaleY;
				a = la * sx;
				b = lb * sx;
				c = lc * sy;
				d = ld * sy;
				worldX = X * sx;
				worldY = Y * sy;
				return;
			}
			var p = Parent;
			worldX = p.a * X + p.b * Y + p.worldX;
			worldY = p.c * X + p.d * Y + p.worldY;
			a = p.a * la + p.b * lc;
			b = p.a * lb + p.b * ld;
			c = p.c * la + p.d * lc;
			d = p.c * lb + p.d * ld;
		}

		public Vector3 GetWorldPosition(Transform transform)
		{
			return transform.TransformPoint(new Vector3(worldX, worldY, 0f));
		}
	}
}
