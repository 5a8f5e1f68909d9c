// PENDING CORE (drop this file when the engine's AssetBundle lands): the one member Networking calls on it.
using System;

namespace UnityEngine
{
    public class AssetBundle
    {
        public static AssetBundle LoadFromMemory(byte[] binary) => throw new NotImplementedException();
    }
}
