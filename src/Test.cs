using UnityEngine;

public class Test : MonoBehaviour
{
	public float force = 10000;
	// Start is called before the first frame update
	void Start()
	{
		// ForceMode2D.Force is the default, so the 10000 acts for a single physics step only.
		GetComponent<Rigidbody2D>().AddForce(new Vector2(force,0));
	}

	// Update is called once per frame
	void Update()
	{
	}
}
