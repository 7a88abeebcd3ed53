// Stand-in for MahApps.Metro.Controls.Position: the window side a Flyout sits against.
namespace MahApps.Metro.Controls
{
    public enum Position
    {
        Top
    }
}
