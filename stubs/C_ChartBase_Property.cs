// Stand-in for the host workstation's C_ChartBase_Property: the base of the property sheets that the host shows for a layer.
namespace renvofen.micaps3
{
    public class C_ChartBase_Property
    {
    }
}
