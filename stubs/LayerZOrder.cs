// Stand-in for the host workstation's LayerZOrder: an entry of the host's layer list.
namespace basic
{
    public class LayerZOrder
    {
        public object obj;
        public int zOrder;
    }
}
