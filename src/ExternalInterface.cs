using UnityEngine;

// Added to ClientProxy's GameObject once the version and file list are loaded.
public class ExternalInterface : MonoBehaviour {
}
