/*
 * At Start, sets queueNum as the render queue of this object's renderer material and, with
 * applyChild, of its direct children's; grandchildren are not visited.
 */
using UnityEngine;

/// <summary>
/// マテリアルのレンダーキューを変える
/// </summary>
public class ChangeRenderQueue : MonoBehaviour
{
	public int queueNum = 3100;

	[SerializeField] bool applyChild = true;

	void Start()
	{
		ApplyRenderQueue(queueNum);
	}

	public void ApplyRenderQueue( int render_queue )
	{
		SetRenderQueue(gameObject, render_queue);

		if (applyChild)
		{
			Transform transform = this.transform;
			for (int i = 0, n = transform.childCount; i < n; ++i)
			{
				SetRenderQueue(transform.GetChild(i).gameObject, render_queue);
			}
		}
	}

	private void SetRenderQueue( GameObject target , int queue )
	{
		if(target == null || target.GetComponent<Renderer>() == null)
		{
			return;
		}
		// Renderer.material gives this renderer its own material instance, so other objects
		// sharing the material keep their queue.
		target.GetComponent<Renderer>().material.renderQueue = queue;
	}
};
