/*
 * Drives one selectable star point: it shows or hides the star objects, toggles the connecting
 * line on selection, and while the effect is on pulses the line material between white and dark
 * gray.
 */
using UnityEngine;

public class ConstellationStarPoint : IStarPoint
{
    [SerializeField]
    private GameObject _go_starLine;

    public GameObject[] _go_star;
    public GameObject[] _go_flare;
    public bool[] flareArray;


    private Color _color_white = Color.white;
    private Color _color_gray = new Color(0.1f, 0.1f, 0.1f);

    public Material _line_material;

    private float _time;
    private bool _effect_play;

    void Start()
    {
        _line_material.SetColor("_Color", _color_white);
        _go_starLine.SetActive(false);
        for (int i = 0; i < _go_flare.Length; i++)
        {
            // flareArray needs an entry for each flare object and sets that object's starting
            // visibility.
            _go_flare[i].SetActive(flareArray[i]);
        }
    }

    void Update()
    {
        if (_effect_play)
        {
            // 白と灰色の間を往復させる
            _line_material.SetColor("_Color", Color.Lerp(_color_white, _color_gray, Mathf.PingPong(_time * 2f, 1f)));
            // The PingPong argument grows 2.8 per second, so one white-to-gray-to-white cycle
            // takes about 0.71 seconds.
            _time += Time.deltaTime * 1.4f;
        }
    }

    //選択中エフェクト
    public void EffectPlay(bool flag)
    {
        _effect_play = flag;

        //エフェクトを切る場合は真っ白に
        if (!_effect_play)
        {
            // Resetting time makes the next pulse start from white.
            _time = 0.0f;
            _line_material.SetColor("_Color", _color_white);
        }
    }

    public override void Selected()
    {
        _go_starLine.SetActive(true);
    }

    public override void NotSelected()
    {
        _go_starLine.SetActive(false);
        EffectPlay(false);
    }

    public override void Show()
    {
        foreach (GameObject go in _go_star)
            go.SetActive(true);
    }

    public override void Hide()
    {
        foreach (GameObject go in _go_star)
            go.SetActive(false);
        _go_starLine.SetActive(false);
    }
}
