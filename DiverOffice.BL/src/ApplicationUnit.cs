/*
 * Read-only record of one measurement unit: its numeric id, resource key, export name and display
 * name, all set once by the constructor; Dispose does nothing.
 */
namespace DiverOffice.BL
{
    public class ApplicationUnit : System.IDisposable
    {
        public void Dispose()
        {

        }

        public ApplicationUnit(int unitID, string resourceName, string exportName, string guiName)
        {
            UnitID = unitID;
            ResourceName = resourceName;
            ExportName = exportName;
            GuiName = guiName;
        }

        public int UnitID { get; }
        public string ResourceName { get; }
        public string ExportName { get; }
        public string GuiName { get; }
    }
}
