// Stand-in for FishNet namespaces that the game imports without using a type from them.
namespace FishNet.Broadcast { interface INamespace { } }
namespace FishNet.CodeGenerating { interface INamespace { } }
namespace FishNet.Component.Spawning { interface INamespace { } }
namespace FishNet.Example.ColliderRollbacks { interface INamespace { } }
namespace FishNet.Managing.Scened { interface INamespace { } }
namespace FishNet.Managing.Timing { interface INamespace { } }
namespace FishNet.Object.Prediction { interface INamespace { } }
namespace FishNet.Observing { interface INamespace { } }
namespace FishNet.Serializing.Helping { interface INamespace { } }
namespace FishNet.Utility { interface INamespace { } }
namespace FishNet.Utility.Extension { interface INamespace { } }
namespace FishNet.Utility.Performance { interface INamespace { } }
