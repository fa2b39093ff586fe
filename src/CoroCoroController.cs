/*
 * Moves a rolling ball and its character on a title screen. Forward rolls the ball and walks the
 * character ahead, while Left and Right slide them between a row of marker positions whose index
 * is the selected save slot. A sideways move runs as a coroutine that blends between markers,
 * updates the title slot selection on arrival, then calls Stop, which allows arrows to be drawn. A
 * second coroutine watches _canDrawArrow and shows the left and right arrow images only where
 * another marker exists. A third coroutine, restarted after every move, plays a rest animation 30
 * seconds after the last move.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CoroCoroController : MonoBehaviour
{
    [SerializeField]
    private GameObject _go_parent;

    [SerializeField]
    private GameObject _go_katamari;

    [SerializeField]
    private GameObject _go_katamariLeft;

    [SerializeField]
    private GameObject _go_katamariRight;

    [SerializeField]
    private Animator _animator_ouji;

    //0からHP,お小遣い,fun,もぐらの順で並べる
    [SerializeField]
    private Transform[] _tran_position;

    [SerializeField]
    private Title2Manager _title2Manager;

    [SerializeField]
    private Image _image_arrowLeft;

    [SerializeField]
    private Image _image_arrowRight;

    [SerializeField]
    private Camera _camera;

    [SerializeField]
    private RectTransform _rect_canvas;

    /// <summary>
    /// Scales both the forward step per call and the sideways blend rate.
    /// </summary>
    private float _speed = 1;

    //0からHP,お小遣い,fun,もぐらの順で並べる
    //HP　= 0
    //お小遣い = 1
    //fun = 2
    //もぐら = 3
    private int _rlIndex = 1;

    private bool _movingSideway = false;
    private bool _moving = false;
    /// <summary>
    /// Read by ShowArrowImage, which reacts only when this flag changes.
    /// </summary>
    private bool _canDrawArrow = false;

    /// <summary>
    /// Handle of the running idle timer, kept so each move can stop and restart it.
    /// </summary>
    private Coroutine _coroutine;

    private GlobalWork _gWork;

    void Start()
    {
        _image_arrowLeft.gameObject.SetActive(false);
        _image_arrowRight.gameObject.SetActive(false);

        // The markers only hold positions, so their renderers are hidden.
        foreach (Transform tran in _tran_position)
            tran.gameObject.GetComponent<MeshRenderer>().enabled = false;
        _coroutine = StartCoroutine(StartGameBreak());

        _gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

        StartCoroutine(ShowArrowImage());
    }

    void Update()
    {
    }

    private IEnumerator StartGameBreak()
    {
        // The rest animation plays only if no move has restarted this timer within the 30 seconds.
        yield return new WaitForSeconds(30);

        if (!_moving)
        {
            _animator_ouji.Play("rest_start");
        }
        yield break;
    }

    public void Forward(bool fastSpeed)
    {
        _canDrawArrow = false;
        _moving = true;
        // The step scales with frame time, so steady motion comes from calling this every frame.
        _go_parent.transform.position += _go_parent.transform.forward * Time.deltaTime * _speed;
        float speedFloat = 5.0f;
        if (fastSpeed)
        {
            speedFloat = 10.0f;
        }
        // Spins the ball about the x axis by 5, or 10 when fast, times deltaTime on each call.
        _go_katamari.transform.RotateAround(new Vector3(1.0f, 0.0f, 0.0f), speedFloat * Time.deltaTime);
        _animator_ouji.Play("walk_f");
        _animator_ouji.speed = 1;
        // ForwardSE clears this flag for 0.55 seconds, so the step sound plays at most once in
        // that span however often Forward is called.
        if (_canPlayForwardSE)
        {
            StartCoroutine(ForwardSE());
        }
        _moving = false;
        // Restarting the idle timer moves the rest animation to 30 seconds after this call.
        StopCoroutine(_coroutine);
        _coroutine = StartCoroutine(StartGameBreak());
    }

    //Forwardから移動アニメーションを消したもの
    public void ForwardRollOnly()
    {
        _canDrawArrow = false;
        _moving = true;
        float speedFloat = 5.0f;
        _go_katamari.transform.RotateAround(new Vector3(1.0f, 0.0f, 0.0f), speedFloat * Time.deltaTime);
        _animator_ouji.Play("walk_f");
        _animator_ouji.speed = 1;
        if (_canPlayForwardSE)
        {
            StartCoroutine(ForwardSE());
        }
        _moving = false;
        StopCoroutine(_coroutine);
        _coroutine = StartCoroutine(StartGameBreak());
    }

    private IEnumerator ForwardSE()
    {
        _canPlayForwardSE = false;
        SingletonMonoBehaviour<SoundController>.Instance.Play(SoundController.eChannel.VOICE1, SoundData.eClipGroup.EtcBank, 4);
        yield return new WaitForSeconds(0.55f);
        _canPlayForwardSE = true;
        yield break;
    }

    public void Left()
    {
        int nextPosIndex = _rlIndex - 1;
        // Nothing happens at index 0, the leftmost marker.
        if (nextPosIndex >= 0)
        {
            StartCoroutine(StartSideways(_rlIndex, nextPosIndex, 1.0f));
            _animator_ouji.Play("walk_l_side");
            _animator_ouji.speed = 1;
        }
    }
    public void Right()
    {
        int nextPosIndex = _rlIndex + 1;
        if (nextPosIndex < _tran_position.Length)
        {
            // The sign of zRotation sets the roll direction: +1 when moving left, -1 when moving
            // right.
            StartCoroutine(StartSideways(_rlIndex, nextPosIndex, -1.0f));
            _animator_ouji.Play("walk_r_side");
            _animator_ouji.speed = 1;
        }
    }

    public void Stop()
    {
        _animator_ouji.Play("stop1");
        _animator_ouji.speed = 1;
        _canDrawArrow = true;
    }

    private IEnumerator StartSideways(int nowIndex, int nextIndex, float zRotation)
    {
        _moving = true;
        _movingSideway = true;
        _canDrawArrow = false;
        SingletonMonoBehaviour<SoundController>.Instance.Play(SoundController.eChannel.SE, SoundData.eClipGroup.EtcBank, 4);
        float lerpCount = 0;

        while (lerpCount < 1)
        {
            // With _speed 1 the blend advances 0.2 per second, so a slide takes about five
            // seconds; Lerp clamps t, so the last frame lands exactly on the target marker.
            lerpCount += _speed * Time.deltaTime * 0.2f;
            _go_parent.transform.position = Vector3.Lerp(_tran_position[nowIndex].position, _tran_position[nextIndex].position, lerpCount);

            _go_katamari.transform.RotateAround(new Vector3(0.0f, 0.0f, zRotation), 10.0f * Time.deltaTime);
            yield return null;
        }

        //タイトルのスロットUIと連動する処理
        _rlIndex = nextIndex;
        // Only indexes 0 to 3 map to save slots.
        if(0 <= _rlIndex && _rlIndex <= 3)
        {
            _title2Manager.SetupSelectedSlot((SaveManager2.Slot)_rlIndex);
        }
        
        // Stop sets _canDrawArrow, which lets ShowArrowImage place arrows for the new index.
        Stop();
        _movingSideway = false;
        _moving = false;
        StopCoroutine(_coroutine);
        _coroutine = StartCoroutine(StartGameBreak());
        _canDrawArrow = true;
        yield break;
    }

    public bool MovingSideway()
    {
        return _movingSideway;
    }

    public SaveManager2.Slot getSelectedSaveDataSlot()
    {
        return (SaveManager2.Slot)_rlIndex;
    }

    private bool _canPlayForwardSE = true;

    private IEnumerator ShowArrowImage()
    {
        // _before holds the flag as last acted on: arrows are placed on a false-to-true change and
        // hidden on a true-to-false change, so they are positioned once and do not follow the ball
        // afterwards.
        bool _before = _canDrawArrow;
        while (true)
        {
            if (!_before && _canDrawArrow)
            {
                Vector3 leftScreenPos;
                Vector3 rightScreenPos;
                float OBJ_Arrowoffset = 0;

                // Example: at index 0 only the right arrow shows, at 3 only the left, and at 1 or
                // 2 both.
                if (_rlIndex == 0)
                {
                    // The world positions of the side objects are converted to screen pixels to
                    // place the images.
                    rightScreenPos = _camera.WorldToScreenPoint(_go_katamariRight.transform.position);
                    _image_arrowRight.rectTransform.position = new Vector2(rightScreenPos.x + OBJ_Arrowoffset, rightScreenPos.y);
                    _image_arrowRight.gameObject.SetActive(true);
                }
                if (_rlIndex == 1 || _rlIndex == 2)
                {
                    rightScreenPos = _camera.WorldToScreenPoint(_go_katamariRight.transform.position);
                    _image_arrowRight.rectTransform.position = new Vector2(rightScreenPos.x + OBJ_Arrowoffset, rightScreenPos.y);
                    _image_arrowRight.gameObject.SetActive(true);
                    leftScreenPos = _camera.WorldToScreenPoint(_go_katamariLeft.transform.position);
                    _image_arrowLeft.rectTransform.position = new Vector2(leftScreenPos.x - OBJ_Arrowoffset, leftScreenPos.y);
                    _image_arrowLeft.gameObject.SetActive(true);
                }
                if (_rlIndex == 3)
                {
                    leftScreenPos = _camera.WorldToScreenPoint(_go_katamariLeft.transform.position);
                    _image_arrowLeft.rectTransform.position = new Vector2(leftScreenPos.x - OBJ_Arrowoffset, leftScreenPos.y);
                    _image_arrowLeft.gameObject.SetActive(true);
                }
                _before = _canDrawArrow;
            }
            if (_before && !_canDrawArrow)
            {
                _image_arrowLeft.gameObject.SetActive(false);
                _image_arrowRight.gameObject.SetActive(false);
                _before = _canDrawArrow;
            }

            yield return null;
        }
    }
}
