using UnityEngine;

/// <summary>
/// Places the camera for the loaded model: distance back from it, at the given height above the
/// model's vertical centre.
/// </summary>
public class MeshTuner : MonoBehaviour
{
	public float distance;

	private float height;

	private float centre;

	public void SetHeight(float value)
	{
		height = value;
		Place();
	}

	public void SetCentre(float value)
	{
		centre = value;
		Place();
	}

	private void Place()
	{
		transform.position = new Vector3(0f, centre + height, -distance);
	}
}
