namespace DiverOffice.BL
{
    /// <summary>
    /// Schema of a database table, handed to a SqlTableSelectionHandler during a database conversion.
    /// </summary>
    public class TableSchema
    {
    }
}
