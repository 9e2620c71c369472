/*
 * Lists the field actions a location can ask for on its diver.
 */
namespace DiverField.Core.Domain
{
    public enum ActionsEnum
    {
        None,
        RestartDiver,
        ReprogramExistingDiver,
        ReplaceExistingDiver,
        InstallNewDiver
    }
}
