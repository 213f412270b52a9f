/*
 * Projects a blob shadow onto the surface in the direction the scene's main light shines. The
 * light is looked up at Start and again on every App.LevelLoaded event. Until a light is found,
 * Update does nothing. Each frame a downward ray finds the ground just below the object, and a
 * second ray from there along the light's forward vector places, orients and scales the shadow at
 * its hit point.
 */
using UnityEngine;

public class BlobShadow : MonoBehaviour
{   
    [SerializeField]
    private Transform _blobShadow;

    private Transform _light;

    [SerializeField]
    private float _minScale = 0.1f;

    [SerializeField]
    private float _maxScale = 1f;

    [SerializeField]
    private float _maxDistance = 2000f;

    [SerializeField]
    private float _minDistance = 5f;
    
    private Vector3 _scaleNear;
    private Vector3 _scalFar;

	public static readonly int ShadowCollisionMask = -524581;	
    private void Awake()
    {
        App.LevelLoaded += LevelLoaded;
    }

    private void OnDestroy()
    {
        App.LevelLoaded -= LevelLoaded;
    }

    void LevelLoaded(string name, int number)
    {
        TryLoadLight();
    }

    private void TryLoadLight()
    {
        // Takes the first Light tagged MainLightSource and stops looking; if no light has that
        // tag, _light keeps whatever it held before.
        Light[] lights = FindObjectsOfType<Light>();

        foreach (Light light in lights)
        {
            if (light.CompareTag("MainLightSource"))
            {
                _light = light.transform;
                break;
            }
        }
    }

    private void Start()
    {
        _scaleNear = new Vector3(_maxScale, _maxScale, _maxScale);
        _scalFar = new Vector3(_minScale, _minScale, _minScale);

        TryLoadLight();
    }

    private void Update()
    {
        if (_light == null)
        {
            return;
        }

        RaycastHit hit;

        Vector3 pos = transform.position;

        //Obtengo el punto mas cercano del terreno
        if (Physics.Raycast(pos + Vector3.up * 4, -Vector3.up, out hit, 4f, ShadowCollisionMask))
        {
            // Ground is searched only within 4 units below the object; on a miss the light ray
            // below starts from the object's own position.
            pos = hit.point;
        }

        // Raycast de la luz a la posible sombra.
        if (Physics.Raycast(pos + Vector3.up * 0.1f, _light.forward, out hit, Mathf.Infinity, ShadowCollisionMask))
        {
            _blobShadow.position = new Vector3(hit.point.x, hit.point.y, hit.point.z);
            _blobShadow.up = Vector3.up;
            // The shadow is laid flat to world up and then turned to the object's local yaw, so it
            // follows the object's heading but not its pitch or roll.
            _blobShadow.Rotate(0f, transform.localEulerAngles.y, 0f);
            // The distance is clamped, reduced by _minDistance and divided by _maxDistance: with
            // the defaults, 5 gives 0 (scale 1) and 1005 gives 0.5 (scale 0.55).
            float scaleFactor = (Mathf.Clamp(hit.distance, _minDistance, _maxDistance) - _minDistance) / _maxDistance;
            _blobShadow.localScale = Vector3.Lerp(_scaleNear, _scalFar, scaleFactor);
        }
    }

}
