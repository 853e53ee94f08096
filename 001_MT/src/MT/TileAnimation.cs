/*
 * Base for tile animations. Each subclass publishes per-channel values and sets a Use flag for
 * each channel it drives; TileAnimator then adds offsets and multiplies scale, rotation, alpha and
 * color across all running animations.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
	public abstract class TileAnimation : ChoreBase
	{
		public bool UseOffset { get; protected set; }
		public bool UseRotation { get; protected set; }
		public bool UseScale { get; protected set; }
		public bool UseAlpha { get; protected set; }
		public bool UseColor { get; protected set; }

		public Vector3 Offset { get; protected set; }
		public Quaternion Rotation { get; protected set; }
		public Vector3 EulerRotation
		{ 
			get { return this.Rotation.eulerAngles; }
			protected set { this.Rotation = Quaternion.Euler(value); }
		}
		public Vector3 Scale { get; protected set; }
		public float Alpha { get; protected set; }
		public Vector3 Color { get; protected set; }

		protected TileAnimation()
		{
		}

		public virtual void CleanUp()
		{
		}
    }
}
