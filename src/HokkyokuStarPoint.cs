/*
 * While it is active, this star point spins _obj_rotate around its local Z axis at _rotate_speed
 * degrees per second. The angle falls unless _reverse is set. Selected and Show turn the spin on,
 * and NotSelected and Hide turn it off. Show and Hide also switch the animator's GameObject. Start
 * begins unselected with _go_ozon shown.
 */
using UnityEngine;

public class HokkyokuStarPoint : IStarPoint
{
	[SerializeField] private Animator _animator;
	[SerializeField] private GameObject _go_ozon;
	[SerializeField] private GameObject _obj_rotate;
	[SerializeField] private float _rotate_speed = 60.0f;

	private float angle;
	[SerializeField] private bool _reverse;

	private bool is_active = false;
	


	// Use this for initialization
	void Start () {
		NotSelected();
		_go_ozon.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () {
		if (is_active == true)
		{
			// The rotation is applied before the angle moves, so each frame shows the angle from
			// the frame before. At 60 degrees per second and 60 fps, the angle changes by 1 degree
			// per frame.
			_obj_rotate.transform.localRotation = Quaternion.AngleAxis(angle,  new Vector3( 0, 0, 1 ));
			if (_reverse)
			{
				angle += _rotate_speed * Time.deltaTime;	
			}
			else
			{
				angle -= _rotate_speed * Time.deltaTime;
			}
		}
	}

	public override void Selected()
	{
		if (_animator.enabled == false)
		{
			_animator.enabled = true;
		}

		is_active = true;
	}

	public override void NotSelected()
	{
		is_active = false;
	}

	public override void Show()
	{
		_animator.gameObject.SetActive(true);
		is_active = true;
	}
	public override void Hide()
	{
		_animator.gameObject.SetActive(false);
		is_active = false;
	}

}
