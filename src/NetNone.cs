/*
 * No-op network peer; updating does nothing and every send only logs an error.
 */
using UnityEngine;

public class NetNone : PeerImplementation {

    protected override void Init() {}

    public override void DoUpdate() {}
    public override void Send(Envelope envelope) {
        Debug.LogError("No network capabilities");
    }

}
