/*
 * Pools and plays visual effects and caches their sounds. The four arrow effects are built from
 * serialized prefabs into one queue per Type. Init puts two instances in each queue, and Play
 * takes one out, building another when the queue is empty. Target group effects and clips are
 * loaded by name from the ResourceManager pool and kept per name. Taken effects stay in activation
 * lists until Free returns one or Clear returns all, and OnAwaken must run before Init or Play
 * because it creates the per-type queues.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TableHeader;

public class EffectManager : VolatileMonoSingleton<EffectManager>
{
    #region CONSTANT
    
    public enum Type
    {
        Fire,
        Line,
        Trail,
        ArrowHit,

        Max
    }
    
    public enum TargetEffGroupType
    {
    	None,
        Activate,   
        Death,       
        Hit,        
    }
    
	#endregion

	#region PRIVATE_VARIABLE
    
    [SerializeField]
    private GameObject objArrowFire;
    
    [SerializeField]
    private GameObject objArrowLine;
    
    [SerializeField]
    private GameObject objArrowTrail;
    
    [SerializeField]
    private GameObject objArrowHit;
    
    private Transform m_trans;
    
    /// <summary>
    /// One queue per Type below Max, indexed by the enum value; the queues themselves are created
    /// in OnAwaken.
    /// </summary>
    private Queue<BaseEffect>[] m_queueEffects = new Queue<BaseEffect>[(int)Type.Max];
    
    /// <summary>
    /// Effects handed out by Play, kept so that Clear can return them to their queues.
    /// </summary>
    private List<BaseEffect> m_listActivated = new List<BaseEffect>();
    
    // 파일 리스트로 그룹짓는다.
    private Dictionary<string, Queue<BaseEffect>> m_dicGroupEff = new Dictionary<string, Queue<BaseEffect>>();
    
    /// <summary>
    /// Group effects handed out by GetGroupEff, returned to the queue under their Name on Clear or
    /// Free.
    /// </summary>
    private List<BaseEffect> m_listActivatedGroupEff = new List<BaseEffect>();
    
    /// <summary>
    /// Clips cached by file name. A failed load is not stored, so it is retried on the next call.
    /// </summary>
    private Dictionary<string, AudioClip> m_dicGroupSound = new Dictionary<string, AudioClip>();
    
	#endregion

	#region UNITY_CALLBACK
    
	override sealed protected void OnAwaken()
    {
        base.OnAwaken();
        
        m_trans = transform;
        
        // Sets the shared root for BaseEffect to this transform; OnDestroyed resets it to null.
        BaseEffect.SetRoot(m_trans);
        
        for(int i = 0, max = (int)Type.Max; i < max; i++)
        {
            m_queueEffects[i] = new Queue<BaseEffect>();
        }
    }
    
	override sealed protected void OnDestroyed()
    {
        base.OnDestroyed();
        
        BaseEffect.SetRoot(null);
        
        for(int i = 0, max = (int)Type.Max; i < max; i++)
        {
            if(m_queueEffects[i] == null)
                continue;
            
            m_queueEffects[i].Clear();
        }
    }
    
	#endregion
	
	#region PUBLIC
    public void Init()
    {
        // Two passes over every Type give two pooled instances of each, except for types whose
        // prefab field is unset.
        for(int i = 0; i < 2; i ++)
        {
            for(int j = 0, j_max = (int)Type.Max; j < j_max; j ++)
            {
                CreateEffect((Type)j);
            }
        }
    }
    
	#endregion
	
	#region PRIVATE_METHOD
    
    private BaseEffect CreateEffect(Type type)
    {
        GameObject origin = null;
        
        float size = 0f;
        
        // Fire and ArrowHit are initialised with size 1, Line and Trail with size 0. A prefab
        // lacking a BaseEffect gets an AssetEffect added.
        switch(type)
        {
            case Type.Fire:
                origin = objArrowFire;
                size = 1.0f;
                break;
            case Type.Line:
                origin = objArrowLine;
                break;
            case Type.Trail:
                origin = objArrowTrail;
                break;
            case Type.ArrowHit:
                origin = objArrowHit;
                size = 1.0f;
                break;
        }
        
        if(origin == null) return null;
        
        var go = Instantiate(origin) as GameObject;
        var effect = go.GetComponent<BaseEffect>();
        
        if(effect == null) effect = go.AddComponent<AssetEffect>();
        
        effect.Init(type, size);
        
        // The new instance goes into the queue rather than to the caller, so Play obtains it
        // through GetEffect.
        m_queueEffects[(int)type].Enqueue(effect);
        
        return effect;
    }
    
	#endregion

	#region PUBLIC
    
    public BaseEffect Play(Type type, Transform trans)
    {
        var effect = GetEffect(type);
        
        if(effect == null)
        {
            // When the pool is empty, one instance is created and dequeued at once, so the pool
            // grows by one for each shortage.
            CreateEffect(type);
            effect = GetEffect(type);
        }
        effect.Play(trans);
        return effect;
    }
    
    public void Play(Type type, Vector3 pos)
    {
        var effect = GetEffect(type);
        if(effect == null)
        {
            CreateEffect(type);
            effect = GetEffect(type);
        }
        effect.Play(pos);
    }
    
	/// <summary>
	/// 과녁등 이벤트에 연출
	/// </summary>
	/// <param name="type">구분</param>
	/// <param name="pos">불변</param>
	/// <param name="data">연출 그룹 데이터</param>
    public void PlayEffect(TargetEffGroupType type, Vector3 pos, TableHeader_TargetEffectData data)
    {
        if(data == null)
            return;
        
        string name_eff = null;
        string name_sound = null;
        string base_sound_name = null;
        
        // Only Hit carries a base sound. A None type leaves every name null, so nothing plays.
        switch(type)
        {
        	case TargetEffGroupType.Activate:
        		name_eff = data.ActivateEffName;
        		name_sound = data.ActivateSoundName;
        		base_sound_name = null;
        		break;
        	case TargetEffGroupType.Death:
        		name_eff = data.DeathEffName;
        		name_sound = data.DeathSoundName;
        		base_sound_name = null;
        		break;
        	case TargetEffGroupType.Hit:
        		name_eff = data.HitEffName;
        		name_sound = data.HitSoundName;
        		base_sound_name = data.HitBaseSoundName;
        		break;
        }
        
        
        BaseEffect effect = GetGroupEff(name_eff); 
        if(effect != null)
            effect.Play(pos);
            
        if(!string.IsNullOrEmpty(base_sound_name))
        {
        	// Picks one name from the comma list. Random.Range with ints excludes the upper bound,
        	// so for N names the index runs from 0 to N-1.
        	var sound_file_names = base_sound_name.Split(",".ToCharArray());
			int index = Random.Range(0, sound_file_names.Length);
	        AudioClip clip = GetGroupEffSound(sound_file_names[index]);  
	        if(clip!=null)
	            MonoSingleton<SoundManager>.Instance.PlayClip(clip, 1.0f);          	
        }		            

        if(!string.IsNullOrEmpty(name_sound))
        {
        	var sound_file_names = name_sound.Split(",".ToCharArray());

        	// Unlike the base sound, every listed clip plays, skipping any that fail to load.
        	for(int i = 0, max = sound_file_names.Length; i < max; i++)
        	{
		        AudioClip clip = GetGroupEffSound(sound_file_names[i]);   
		        if(clip == null) continue; 
		        MonoSingleton<SoundManager>.Instance.PlayClip(clip, 1.0f);         		
        	}

        }
    }
    
    private BaseEffect GetGroupEff(string file_name)
    {
        if(CommonDefines.IsEmptyString(file_name))
            return null;
            
        if(!m_dicGroupEff.ContainsKey(file_name))
        {
            m_dicGroupEff.Add(file_name, new Queue<BaseEffect>());
        }
            
        var queue_eff = m_dicGroupEff[file_name];
        
        // A name's queue starts empty and gets one pooled object whenever it runs out. Clear and
        // Free later return that effect to the queue keyed by its Name.
        if(queue_eff.Count == 0)
        {
            var go = MonoSingleton<ResourceManager>.Instance.GetPoolObject<GameObject>(file_name);
            
            if(go == null) return null;

            var effect = go.GetComponent<BaseEffect>();
            if(effect == null) effect = go.AddComponent<AssetEffect>();

            effect.Init(file_name, 1.0f);

            queue_eff.Enqueue(effect);
        }        
             
        var eff_group = queue_eff.Dequeue();
        m_listActivatedGroupEff.Add(eff_group);
        return eff_group;
    }
    
    
    private AudioClip GetGroupEffSound(string file_name)
    {
        if(CommonDefines.IsEmptyString(file_name))
            return null;
            
        if(!m_dicGroupSound.ContainsKey(file_name))
        {
            var clip = MonoSingleton<ResourceManager>.Instance.GetPoolObject<AudioClip>(file_name);
            
            if(clip == null) return null;
            
            m_dicGroupSound.Add(file_name, clip);
        }
        
        return m_dicGroupSound[file_name];
    }
    
    public AudioClip GetEmoticonEffSound(string file_name)
    {
        if(CommonDefines.IsEmptyString(file_name))
            return null;
            
        // Returns only clips already cached by GetGroupEffSound; an uncached name gives null and
        // adds nothing.
        if(!m_dicGroupSound.ContainsKey(file_name))
        {
            AudioClip clip = null;
            
            if(clip == null) return null;
            
            m_dicGroupSound.Add(file_name, clip);
        }
        
        return m_dicGroupSound[file_name];        
    }
    
    #endregion
	
	#region PRIVATE_METHOD
    
    private BaseEffect GetEffect(Type type)
    {
        // Returns null on an empty queue instead of creating an instance. The taken effect is
        // recorded as active.
        if(m_queueEffects[(int)type].Count == 0)
            return null;
            
        var eff = m_queueEffects[(int)type].Dequeue();
        m_listActivated.Add(eff);
        
        return eff;
    }
    #endregion
	#region PUBLIC
    
    public void Clear()
    {
        // Each effect goes back to the queue of its own Type. The active list is then emptied so
        // the same effects are not returned twice.
        for(int i = 0, max = m_listActivated.Count; i < max; i++)
        {
            var effect = m_listActivated[i];

            effect.Clear();
            
            m_queueEffects[(int)effect.Type].Enqueue(effect);
        }
        
        m_listActivated.Clear();
        
        for(int i = 0, max = m_listActivatedGroupEff.Count; i < max; i++)
        {
            var effect = m_listActivatedGroupEff[i];
            effect.Clear();
            m_dicGroupEff[effect.Name].Enqueue(effect);
        }
        
        m_listActivatedGroupEff.Clear();
    }
    
    public void Free(BaseEffect target)
    {
        if(target == null)
            return;
        
        target.Clear();
        
        // Group effects go back to the queue under their Name; all others go to their Type queue.
        if(target.Type == Type.Max) // custom
        {
            m_listActivatedGroupEff.Remove(target);
            m_dicGroupEff[target.Name].Enqueue(target);
            return;
        }
        
        m_listActivated.Remove(target);
        m_queueEffects[(int)target.Type].Enqueue(target);
    }

	#endregion
}
