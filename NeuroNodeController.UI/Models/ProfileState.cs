/*
 * Names four profile states. None is 0, so it is the value of any unset ProfileState field.
 */
namespace NeuroNodeController.UI.Models
{
    public enum ProfileState
    {
        None,
        Clean,
        Dirty,
        Device
    }
}
