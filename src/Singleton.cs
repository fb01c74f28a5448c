/// <summary>
/// One instance per T, made on the first GetInstance().
/// </summary>
public class Singleton<T> where T : class, new() {
    protected static T mInstance;

    public static T GetInstance() {
        if (mInstance == null) {
            mInstance = new T();
        }
        return mInstance;
    }
}
