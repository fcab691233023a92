/*
 * Enumerates room import modes for the main view, including None.
 */
namespace CalHydraConnect.Ui.Controls.MainView
{
    public enum RoomImportMode
    {
        Architecture,
        Mep,
        None
    }
}
