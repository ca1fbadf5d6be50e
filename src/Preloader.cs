/*
 * Spins the assigned sprite about its Z axis by _speed degrees every frame, using a transform
 * cached once in Awake.
 */
using UnityEngine;
using DG.Tweening;

public class Preloader : MonoBehaviour
{
    public UISprite _rounded;
    Transform _trRounded;


    public float _speed = -1;

    void Awake()
    {
        if (_trRounded == null)
            _trRounded = _rounded.transform;
    }

    private void Update()
    {
        if (_trRounded != null)
            _trRounded.Rotate(new Vector3(0, 0, _speed));
    }
}
