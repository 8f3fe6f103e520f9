using UnityEngine;

/// <summary>
/// Places the camera for the loaded model: ec back from it, at the height fh above the model's
/// vertical centre ev.
/// </summary>
public class MeshTuner : MonoBehaviour
{
	public float ec;

	private float height;

	private float centre;

	public void fh(float a)
	{
		height = a;
		Place();
	}

	public void ev(float a)
	{
		centre = a;
		Place();
	}

	private void Place()
	{
		transform.position = new Vector3(0f, centre + height, -ec);
	}
}
