using UnityEngine;

// ResourceManager's load callbacks. is_default is true when the type's default stands in while the
// asset loads.
public delegate void delegateImageLoading(bool is_default, Texture2D tex);
public delegate void delegateGameObjectLoading(bool is_default, GameObject obj);
public delegate void delegateSoundLoading(AudioClip clip);
public delegate void delegateAniLoading(AnimationClip clip);
public delegate void delegateAtlasLoading(UIAtlas atlas);
public delegate void delegateSceneLoading();
