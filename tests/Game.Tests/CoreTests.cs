using UnityEngine;
using Xunit;

/// <summary>
/// The curves the arrow's flight and the cameras follow.
/// </summary>
public class CoreTests
{
	[Fact]
	public void Curves_RunThroughTheirEndPointsAndClampTime()
	{
		// An arrow flies on the Bezier from its fire position to its destination.
		Bezier bezier = new Bezier(Vector3.zero, new Vector3(0f, 4f, 10f), new Vector3(0f, 0f, 20f));
		Assert.Equal(new Vector3(0f, 2f, 10f), bezier.GetPointAtTime(0.5f));
		Assert.Equal(new Vector3(0f, 0f, 20f), bezier.GetPointAtTime(3f));

		Catmull catmull = new Catmull(Vector3.zero, Vector3.one, new Vector3(2f, 2f, 2f), new Vector3(3f, 3f, 3f));
		Assert.Equal(Vector3.one, catmull.GetPointAtTime(-1f));
		Assert.Equal(new Vector3(5f, 5f, 5f), catmull.GetPointAtTime(new Vector3(5f, 5f, 5f), 1f));
	}
}
