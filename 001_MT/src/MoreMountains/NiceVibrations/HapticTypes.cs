/*
 * Seven haptic kinds numbered 0 to 6, with Selection first.
 */
namespace MoreMountains.NiceVibrations{
	public enum HapticTypes
	{
		Selection, 
		Success, 
		Warning, 
		Failure,
		LightImpact,
		MediumImpact,
		HeavyImpact
	}
}
