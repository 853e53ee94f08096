/*
 * Reads a preset item's name, returning null for a null item instead of throwing.
 */
namespace MT.Model
{
    public static class ColorPresetItemEx
    {
        public static string GetNameIfNotNull(this ColorPresetItem item)
        {
            return item == null ? null : item.Name;
        }
    }
}
