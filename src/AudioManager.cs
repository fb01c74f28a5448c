/*
 * Plays sounds loaded from asset bundles and keeps one instantiated AudioSource per sound name,
 * parented to this object. A play request for an unloaded name starts LoadAudioSource and records
 * the request: PlayAudio in mWaitPlayAudio, PlaySingleAudio in mSingleAudioName and PlayBackAudio
 * in mBackAudioName. When a load finishes, LoadAudioSource checks all three and plays the new
 * source for each match. enableAudio, read from PlayerPrefs at Start, gates every play call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour{
	
	protected static AudioManager mInst;
	
	public static AudioManager instance{
		get{
			if (mInst == null) {
				GameObject obj = new GameObject("AudioManager");
				mInst = obj.AddComponent<AudioManager>();
				GameObject.DontDestroyOnLoad(obj);
			}
			return mInst;
		}
	}
		
	protected AudioSource mSingleAudioSource = null;
	protected AudioSource mBackAudioSource = null;
	/// <summary>
	/// Stays false until Start runs, so play calls made before then are ignored.
	/// </summary>
	protected bool mEnableAudio = false;
	protected Dictionary<string, AudioSource> mAudioList = new Dictionary<string, AudioSource>();
	protected string mSingleAudioName = string.Empty;
	protected string mBackAudioName = string.Empty;
	protected List<string> mWaitPlayAudio = new List<string>();
	protected List<string> mLoadingAudio = new List<string>();
				
	public bool enableAudio{
		get{ 
			return mEnableAudio;
		}
		set{
			if(mEnableAudio != value){
				mEnableAudio = value;
				if(mEnableAudio){
					EnableAudio();
				}else{
					DisableAudio();
				}
			}
		}
	}
	
	protected void EnableAudio(){
		// Resumes the last requested background sound, which PlayBackAudio records even while
		// audio is disabled.
		PlayBackAudio(mBackAudioName);
	}
			
	/// <summary>
	/// Sources started by PlayAudio keep playing.
	/// </summary>
	protected void DisableAudio(){
		if(mSingleAudioSource != null && mSingleAudioSource.isPlaying){
			mSingleAudioSource.Stop();
		}
		
		if(mBackAudioSource != null && mBackAudioSource.isPlaying){
			mBackAudioSource.Stop();
		}
	}
		
    void Start (){
        // A missing "voice" key reads as 0, so sound is on by default; any other stored value
        // turns it off.
        enableAudio = ( PlayerPrefs.GetInt ("voice")==0 );
	}

	void Update(){
		
	} 
			
	public void Clear(){
		foreach(var item in mAudioList){
			if(item.Value != null && item.Value.isPlaying){
				item.Value.Stop();
			}
			GameObject.Destroy(item.Value.gameObject);
		}
		mAudioList.Clear ();
	}
	
	public void PlayAudio(string audioName){
		if(string.IsNullOrEmpty(audioName)){
			return;
		}
		
		if(!enableAudio){
			return;
		}
		
		AudioSource audioSource = null;
		// On a miss the name is queued once. LoadAudioSource ignores a second start for a name
		// that is already loading.
		if(!mAudioList.TryGetValue(audioName, out audioSource)){
			if(!mWaitPlayAudio.Contains(audioName)){
				mWaitPlayAudio.Add(audioName);
			}
			StartCoroutine(LoadAudioSource(audioName));
			return;
		}
		
		if(audioSource == null){
			return;
		}
		audioSource.Play();
	}

	public void PlaySingleAudio(string audioName){
		if(!enableAudio){
			return;
		}
		
		mSingleAudioName = audioName;
		
		if(mSingleAudioSource != null){
			// Source names equal sound names because LoadAudioSource renames each instance. The
			// same name restarts from the beginning, and a different name stops the old source
			// first.
			if(string.Equals(audioName, mSingleAudioSource.name)){
				if(mSingleAudioSource.isPlaying){
					mSingleAudioSource.Stop();
				}
				mSingleAudioSource.Play();
				return;
			}else{
				if(mSingleAudioSource.isPlaying){
					mSingleAudioSource.Stop();
				}
				mSingleAudioSource = null;
			}
		}
		
		if(string.IsNullOrEmpty(audioName)){
			return;
		}
		
		// On a miss TryGetValue sets mSingleAudioSource to null. LoadAudioSource assigns it later
		// if mSingleAudioName still names this sound.
		if(!mAudioList.TryGetValue(audioName, out mSingleAudioSource)){
			StartCoroutine(LoadAudioSource(audioName));
			return;
		}
		
		if(mSingleAudioSource == null){
			return;
		}
		mSingleAudioSource.Play();
	}
		
	public void PlayBackAudio(string audioName){
		// Recorded before the enable check so EnableAudio can start it later.
		mBackAudioName = audioName;
		if(!enableAudio){
			return;
		}
		if(mBackAudioSource != null){
			if(string.Equals(audioName, mBackAudioSource.name)){
				// Unlike the single sound, a background sound that is already playing keeps
				// running and is not restarted.
				if(!mBackAudioSource.isPlaying){
					mBackAudioSource.volume = 1;
					mBackAudioSource.Play();
				}
				return;
			}else{
				if(mBackAudioSource.isPlaying){
					mBackAudioSource.Stop();
				}
				mBackAudioSource = null;
			}
		}
		
		if(string.IsNullOrEmpty(audioName)){
			return;
		}
		
		if(!mAudioList.TryGetValue(audioName, out mBackAudioSource)){
			StartCoroutine(LoadAudioSource(audioName));
			return;
		}
		
		if(mBackAudioSource == null){
			return;
		}
		mBackAudioSource.volume = 1;
		mBackAudioSource.Play();
	}
	
	public IEnumerator LoadAudioSource(string audioName){
		if(string.IsNullOrEmpty(audioName)){
			yield break;
		}
				
		// Keeps one load per name in flight. The name is removed before the result checks, so a
		// failed load can be retried.
		if(mLoadingAudio.Contains(audioName)){
			yield break;
		}
		mLoadingAudio.Add(audioName);
		List<string> pathList = AssetManager.instance.GetAllDependencies(audioName.ToLower());
		BatchAsset batchAsset = AssetManager.instance.LoadBatchAsset(pathList, AssetPathType.Type_RunAssets);
        yield return StartCoroutine(batchAsset.Wating());
        batchAsset.LoadAll();
        RyAsset asset = batchAsset.GetAsset(0);
		
		mLoadingAudio.Remove(audioName);
        // Takes the bundle's first asset as the prefab; it must carry an AudioSource.
        GameObject obj = asset.AssetBundle.LoadAsset(asset.AssetBundle.GetAllAssetNames ()[0]) as GameObject;
        
		if(obj == null){
			yield break;
		}
		GameObject audioObj = GameObject.Instantiate(obj) as GameObject;
		if(audioObj == null){
			yield break;
		}
		AudioSource audioSource = audioObj.GetComponent<AudioSource>();
		if(audioSource == null){
			GameObject.Destroy(audioObj);
			yield break;
		}
		
	    // The name checks below and in the play methods match this name.
	    audioObj.name = audioName;
	    audioObj.transform.parent = this.transform;
        
		mAudioList.Add(audioName, audioSource);
		
		if(mWaitPlayAudio.Contains(audioSource.name)){
			mWaitPlayAudio.Remove(audioSource.name);
			if(enableAudio){
				audioSource.Play();
			}
		}
		
		if(string.Equals(audioSource.name, mSingleAudioName)){
			mSingleAudioSource = audioSource;
			if(enableAudio && !mSingleAudioSource.isPlaying){
				mSingleAudioSource.Play();
			}
		}
		
		if(string.Equals(audioSource.name, mBackAudioName)){
			mBackAudioSource = audioSource;
			if(enableAudio && !mBackAudioSource.isPlaying){
				mBackAudioSource.Play();
			}
		}
	}
}
