// Stand-in for the Spine runtime (Esoteric Software): Animation, a named clip of a given duration in seconds.
namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}

		public string Name { get; private set; }
		public float Duration { get; private set; }
	}
}
