// Stand-in for Photon PUN with no network: an RPC to All runs the named method of the view's component on
// this client at once, one to Others reaches nobody here; every RPC sent is kept in sent.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others }

    public class PhotonView : MonoBehaviour
    {
        public MonoBehaviour component;
        public readonly List<string> sent = new List<string>();

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            sent.Add($"{methodName} -> {target}");
            if (target == RpcTarget.All)
                component.SendMessage(methodName, parameters);
        }
    }
}
