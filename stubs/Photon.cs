// Stand-in for Photon PUN 2 (Photon.Pun): no game server can be reached here, so it acts as the
// library does offline. Only the members that src/ calls, written from those calls.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, AllBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPCAttribute : Attribute
    {
    }

    public static class PhotonNetwork
    {
        public static bool OfflineMode;

        public static bool IsConnected => OfflineMode;
        public static bool IsConnectedAndReady => OfflineMode;
        public static bool IsMasterClient => OfflineMode;
        public static bool InRoom => false;

        /// <summary>Offline nothing is buffered on a server, so there is nothing to remove.</summary>
        public static bool RemoveBufferedRPCs(int viewId = 0, string methodName = null, int[] callersActorNumbers = null) => false;
    }

    public class PhotonView : MonoBehaviour
    {
        static int nextViewID = 1;

        public int ViewID = nextViewID++;
        public bool IsMine => true;

        /// <summary>Calls the [PunRPC] method of that name on this object at once.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.IsConnected && !PhotonNetwork.OfflineMode)
            {
                Debug.LogError($"RPC {methodName} not sent: neither connected nor in offline mode.");
                return;
            }
            foreach (MonoBehaviour b in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo m = FrameLoop.Find(b.GetType(), methodName);
                if (m != null && m.IsDefined(typeof(PunRPCAttribute))) FrameLoop.Invoke(m, b, parameters);
            }
        }

        public static PhotonView Find(int viewID) =>
            GameObject.scene.Select(g => g.GetComponent<PhotonView>()).FirstOrDefault(v => v != null && v.ViewID == viewID);
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}
