namespace AldaBex.VPS.Models.EasyAccess
{
    /// <summary>
    /// Entry of EasyAccessProject.OSGJSPresentations.
    /// </summary>
    public class OSGJSPresentation
    {
    }
}
