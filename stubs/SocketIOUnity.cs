// Stand-in for SocketIOUnity: the Unity wrapper around SocketIOClient. Only the constructor and
// Emit the game calls; Emit hands on to SocketIOClient's EmitAsync. Not the wrapper's code.
using System;
using SocketIOClient;

public class SocketIOUnity : SocketIO
{
    public enum UnityThreadScope { Update }

    public SocketIOUnity(Uri uri, SocketIOOptions options, UnityThreadScope scope = UnityThreadScope.Update) : base(uri, options) { }

    public void Emit(string eventName, params object[] data)
    {
        _ = EmitAsync(eventName, data);
    }
}
