/*
 * Enumerates redimensioning status colors: Equal, Red, Green and Varia.
 */
namespace CalHydraConnect.Ui.Controls.ReDimensioning
{
    public enum StatusColor
    {
        Equal,
        Red,
        Green,
        Varia
    }
}
