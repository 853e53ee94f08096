// Stand-in for NativeShare (opens the phone's share sheet): a Linux standalone player has no share sheet, so Share does nothing.
public class NativeShare
{
    public void AddFile(string filePath)
    {
    }

    public void SetText(string text)
    {
    }

    public void Share()
    {
    }
}
