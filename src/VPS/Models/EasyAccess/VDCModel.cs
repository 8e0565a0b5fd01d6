namespace AldaBex.VPS.Models.EasyAccess
{
    /// <summary>
    /// Entry of EasyAccessProject.VDCModels.
    /// </summary>
    public class VDCModel
    {
    }
}
