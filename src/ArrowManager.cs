/*
 * Keeps a pool of ArrowObject instances built from the serialized prefab; pooled arrows are
 * parented under this manager and stay inactive. GetArrow looks up the arrow resource row by id
 * and takes an arrow from the queue, creating one if the queue is empty. It then starts that
 * arrow's model load and records the arrow as active unless it is for display. Free and
 * ClearArrows hand arrows back through ArrowObject.Clear, which reparents them here and
 * deactivates them, and then re-queue them. Get maps a Rigidbody back to its active arrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArrowManager : VolatileMonoSingleton<ArrowManager> {
	
	[SerializeField]
	private GameObject prefabArrow;
	
	/// <summary>
	/// Set in OnAwaken; CreateArrow, Free and ClearArrows parent arrows to it, so arrows created
	/// before OnAwaken would end up at the scene root.
	/// </summary>
	private Transform m_trans;	// 본 오브젝트의 캐싱 Transform. 
	
	// Pool.
	private Queue<ArrowObject> m_queuePool = new Queue<ArrowObject>();
	/// <summary>
	/// Only arrows from GetArrow outside display mode; display arrows are never listed, so
	/// ClearArrows and Get do not see them.
	/// </summary>
	private	List<ArrowObject>	m_listActivated = new List<ArrowObject>();	
	
	protected override void OnAwaken() {
		base.OnAwaken();
		
		m_trans = transform;
	}
	
	protected override void OnDestroyed() {
		base.OnDestroyed();
		
		// Active arrows go back into the queue first, then both collections are emptied.
		ClearArrows();
		
		m_queuePool.Clear();
		m_listActivated.Clear();
	}
	
	// Pool을 초기화한다. 
	public void InitPool(int count) {
		// Fills only while the queue is empty: a second call with pooled arrows left adds nothing,
		// and a count of zero or less creates none.
		if (m_queuePool.Count > 0) return;
		
		for (int i=0; i<count; ++i) {
			CreateArrow();
		}
	}
	
	// 현재 활성화 되어 있는 화살을 제거한다. 
	
	public void ClearArrows() {
		for (int i=0, imax=m_listActivated.Count; i<imax; ++i) {
			ArrowObject arrow = m_listActivated[i];
			if (arrow == null) 									continue;
			// Keeps an arrow that is already queued from being enqueued a second time.
			if (m_queuePool.Contains(arrow)) 					continue;
			
			arrow.Clear(m_trans);   				// Pool 에 포함되면 자동으로 parenting
			m_queuePool.Enqueue(arrow);
		}
		
		m_listActivated.Clear();
	}
	
	// Pool 에 새로운 화살을 생성한다. 
	
	private ArrowObject CreateArrow() {
		GameObject objArrow = Instantiate(prefabArrow) as GameObject;
		objArrow.transform.parent = m_trans;
		
		// The prefab must carry an ArrowObject; the component goes into the queue, not the
		// GameObject.
		ArrowObject arrowObject = objArrow.GetComponent<ArrowObject>();
		m_queuePool.Enqueue(arrowObject);
		
		// Stays inactive in the pool until ArrowObject.Load activates it.
		objArrow.SetActive(false);
		
		return arrowObject;
	}
	
	// 전시용 로딩
	public ArrowObject GetDisplayArrow(int id, bool use_alternative, ArrowObject.delegateArrowLoading callback) {
		return GetArrow(id, use_alternative, true, callback);
	}
	
	// 화살을 가져온다. 
	public ArrowObject GetArrow(int id, bool use_alternative, bool is_display_mode = false, ArrowObject.delegateArrowLoading callback = null) {
		TableHeader.TableHeader_ArrowResource data = Singleton<TableManager>.Instance.GetItemShapeData<TableHeader.TableHeader_ArrowResource>(id);
		// An unknown id returns null before the pool is touched.
		if (data == null) return null;
		
		if (m_queuePool.Count == 0) {
			// The pool grows by one whenever it runs dry, so GetArrow never fails for lack of
			// pooled arrows.
			CreateArrow();
		}
		
		ArrowObject arrowObject = m_queuePool.Dequeue();
		arrowObject.Load(data, callback, use_alternative);
		
		// Display arrows are left untracked, so only Free returns them to the pool.
		if (is_display_mode == false) {
			m_listActivated.Add(arrowObject);
		}
		
		return arrowObject;
	}
	
	// 화살의 여부를 확인한다. 
	public ArrowObject Get(Rigidbody arrow) {
		// Linear search over the active list only.
		return m_listActivated.Find(r => r.RigidBody == arrow);
	}
	
	// 화살 취소. 
	public void Free(ArrowObject obj) {
		// Freeing an arrow that is already queued does nothing, so a double Free is harmless.
		if (m_queuePool.Contains(obj))		return;
		
		obj.Clear(m_trans);		// 부모가 다시 변경된다. 
		m_listActivated.Remove(obj);
		m_queuePool.Enqueue(obj);
	}
}
