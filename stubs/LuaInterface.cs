// Stand-in for ToLua's LuaInterface, which no registry serves: not ToLua, only what the game's
// scripts call. No Lua VM runs here; a LuaFunction wraps the delegate that the caller hands in.
using System;
using UnityEngine;

namespace LuaInterface {
    public class LuaFunction {
        private Action<object> function;

        public LuaFunction(Action<object> function) {
            this.function = function;
        }

        public void Call<T1>(T1 arg1) {
            function(arg1);
        }
    }

    public class LuaByteBuffer {
        public byte[] buffer;

        public LuaByteBuffer(byte[] buffer) {
            this.buffer = buffer;
        }
    }

    public static class Debugger {
        public static void Log(string str) {
            Console.WriteLine(str);
        }
    }

    // ToLua starts its Lua VM from this behaviour; no Lua script is part of this project, so it has
    // nothing to run.
    public class LuaClient : MonoBehaviour {
    }
}
