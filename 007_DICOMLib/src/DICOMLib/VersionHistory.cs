namespace DICOMLib
{
    //**************************************************************************
    /// <summary>
    /// Placeholder class for the version history of the library.
    /// </summary>
    //**************************************************************************
    internal sealed class VersionHistory
    {
    }
}
