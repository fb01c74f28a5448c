using UnityEngine;

public class UIManager : MonoBehaviour {

	protected static UIManager mInst;

	public static UIManager instance{
		get{
			if (mInst == null) {
				GameObject obj = new GameObject("UIManager");
				mInst = obj.AddComponent<UIManager>();
				GameObject.DontDestroyOnLoad(obj);
			}
			return mInst;
		}
	}

	// ClientProxy calls it only so that the UIManager exists from the start.
	public void pass(){
	}
}
