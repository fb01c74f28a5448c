namespace RyClient {
    /// <summary>
    /// ClientProxy ticks it every frame and disconnects it when destroyed; no connection is opened
    /// in this part of the client.
    /// </summary>
    public class NetClient {
        private static NetClient mInstance;

        public static NetClient Instance {
            get {
                if (mInstance == null) {
                    mInstance = new NetClient();
                }
                return mInstance;
            }
        }

        public void Update(float deltaTime) {
        }

        public void Disconnect() {
        }
    }
}
