// Stand-in for the host workstation's IDataChangedBySelf and its DataChangedBySelf delegate: how a layer tells the host
// that it has changed its own data.
namespace basic
{
    public delegate void DataChangedBySelf(string what, string parameter);

    public interface IDataChangedBySelf
    {
        event DataChangedBySelf DataChanged;
    }
}
