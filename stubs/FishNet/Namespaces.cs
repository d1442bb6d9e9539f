// Stand-in for FishNet: namespace holders until the networking stand-in lands.
namespace FishNet { class NamespaceHolder { } }
namespace FishNet.Component.Spawning { class NamespaceHolder { } }
