// Stand-in for namespaces that the scripts only name in using lines: the Unity engine's scene
// management, and the PlayMaker and Rewired plug-ins.
namespace UnityEngine.SceneManagement { }
namespace HutongGames.PlayMaker { }
namespace Rewired { }
