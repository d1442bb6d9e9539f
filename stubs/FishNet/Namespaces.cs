// Stand-in for FishNet: namespaces the game imports without using a type of them.
namespace FishNet.Component.Spawning { class NamespaceHolder { } }
