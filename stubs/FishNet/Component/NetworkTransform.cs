// Stand-in for FishNet's NetworkTransform: the transform is shared in this process, so there is nothing to send or smooth.
using FishNet.Object;

namespace FishNet.Component.Transforming
{
    public class NetworkTransform : NetworkBehaviour
    {
        public void Teleport() { }
    }
}
