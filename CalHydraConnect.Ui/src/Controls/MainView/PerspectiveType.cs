/*
 * Lists the main view's perspectives, each with a fixed integer value.
 */
namespace CalHydraConnect.Ui.Controls.MainView;

public enum PerspectiveType
{
    Draw = 0,
    Transfer = 1,
    Results = 2,
    License = 3,
    Labeling = 4
}
