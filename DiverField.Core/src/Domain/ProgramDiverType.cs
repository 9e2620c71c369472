/*
 * Lists how a diver is to be programmed: not at all, new, or replacing.
 */
namespace DiverField.Core.Domain
{
    public enum ProgramDiverType
    {
        None,
        InstallNew,
        ReplaceExisting
    }
}
