using UnityEngine;

/// <summary>
/// Puts the player's airplane in the level and gives it the controller of the chosen control type.
/// </summary>
public class AirplaneSpawner : MonoBehaviour
{
	public Airplane SpawnAirplane(AirplaneData data, Transform spawnPoint)
	{
		GameObject airplane = Instantiate(data.Airplane, spawnPoint.position, spawnPoint.rotation);
		return airplane.GetComponent<Airplane>();
	}

	/// <summary>
	/// Replaces the airplane's controller with a calibrated one of type T.
	/// </summary>
	public T SetControlType<T>(Airplane airplane) where T : AirplaneController
	{
		foreach (AirplaneController old in airplane.GetComponents<AirplaneController>())
		{
			old.Airplane = null;
			Destroy(old);
		}
		T controller = airplane.gameObject.AddComponent<T>();
		controller.Airplane = airplane;
		controller.Calibrate();
		return controller;
	}
}
