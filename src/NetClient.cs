namespace RyClient {
    /// <summary>
    /// ClientProxy ticks it every frame and disconnects it when destroyed; no connection is opened
    /// in this part of the client.
    /// </summary>
    public class NetClient {
        public static NetClient Instance {
            get {
                return Singleton<NetClient>.GetInstance();
            }
        }

        public void Update(float deltaTime) {
        }

        public void Disconnect() {
        }
    }
}
