/*
 * Throws a physics die and reads or forces the face that ends on top. A throw starts with StartFly
 * or StartFlyWithResult. Update then restarts any throw still flying after 5 seconds and rotates
 * toward a requested result 0.65 seconds in. Once a collision with a "Desc"-tagged collider has
 * cleared bFlying and the rigidbody sleeps, Update runs FindResult. WhichIsUp reads the top face,
 * and RotateOn turns the die until that face matches a requested number.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Dice : MonoBehaviour
{

    public Vector3 _DropPoint;
    public float _angle;
    public bool bFlying = true;

    public float dragForce = 2;

    /// <summary>
    /// Local axes for faces 1, 2 and 3; WhichIsUp gives each opposite face 7 minus its number.
    /// </summary>
    private Vector3[] _sides = { Vector3.up, Vector3.right, -Vector3.forward };
    private int needResult = -1;
    private int _result = -1;
    private int _numPl = 1;

    private float timerSave;
    private float timerStart;
    /// <summary>
    /// 0 means idle, 1 means thrown, 2 means the mid-flight rotation is done; states 1 and 2 both
    /// wait for landing.
    /// </summary>
    private int _needTest = 0;

    public void StartFly(Vector3 point, int numPl)
    {
        GetComponent<Rigidbody>().MovePosition(new Vector3(point.x, point.y, point.z));
        // Integer Random.Range excludes its upper bound, so each angle is 0 to 360 degrees.
        GetComponent<Rigidbody>().MoveRotation(Quaternion.Euler(new Vector3(UnityEngine.Random.Range(0, 361), UnityEngine.Random.Range(0, 361), UnityEngine.Random.Range(0, 361))));
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().AddTorque(transform.up * dragForce);
        if (this.enabled)
            StartCoroutine(AddForce(0.35f, numPl));
        needResult = -1;
        _result = -1;
        bFlying = true;
        timerSave = Time.time + 5f;
        timerStart = Time.time;
        _needTest = 1;
    }

    /// <summary>
    /// After the delay, pushes the die along z: toward negative z for player 2 and positive z
    /// otherwise.
    /// </summary>
    private IEnumerator AddForce(float waitTime, int numPl)
    {
        yield return new WaitForSeconds(waitTime);

        GetComponent<Rigidbody>().AddForce(new Vector3(0, 0, numPl == 2 ? -dragForce * 5f : dragForce * 5f));
    }

    public void StartFlyWithResult(Vector3 point, int willResult, int numPl)
    {
        Debug.Log(name + " localPos=" + point);
        transform.localPosition = point;
        Vector3 vec = new Vector3(0f, 0f, 0f);
        if (willResult == 1) vec = Vector3.left;
        else if (willResult == 2) vec = Vector3.up;
        else if (willResult == 3) vec = Vector3.right;
        else if (willResult == 4) vec = new Vector3(0f, 0.5f, -0.5f);
        else if (willResult == 5) vec = Vector3.down;
        else if (willResult == 6) vec = new Vector3(0.5f, 0f, -0.5f);

        transform.forward = vec;
        needResult = willResult;

        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().AddForce(new Vector3(0, 0, numPl == 1 ? dragForce : -dragForce));
        GetComponent<Rigidbody>().AddTorque(transform.forward * dragForce);
        GetComponent<Rigidbody>().AddTorque(transform.up * dragForce);
        GetComponent<Rigidbody>().AddTorque(transform.right * dragForce);
        bFlying = true;
        timerSave = Time.time + 5f;
        timerStart = Time.time;
        _needTest = 1;
    }

    public void SetResult2D(int willResult)
    {
        RotateOn(willResult);
    }

    /// <summary>
    /// Tries fixed sequences of 90-degree turns, reading the top face after each and stopping at
    /// the first match with the mapped number. If nothing matches, the die stays in the last
    /// orientation tried. Each four-turn single-axis loop ends back where it started.
    /// </summary>
    private void RotateOn(int num)
    {
        num = toDiceResult(num);
        for (int i = 0; i < 4; i++)
        {
            this.transform.Rotate(Vector3.forward, 90f);
            _result = WhichIsUp();
            if (_result == num)
                return;
        }

        for (int i = 0; i < 4; i++)
        {
            this.transform.Rotate(Vector3.right, 90f);
            _result = WhichIsUp();
            if (_result == num)
                return;
        }

        for (int i = 0; i < 4; i++)
        {
            this.transform.Rotate(Vector3.up, 90f);
            _result = WhichIsUp();
            if (_result == num)
                return;
        }

        for (int i = 0; i < 4; i++)
        {
            this.transform.Rotate(Vector3.forward, 90f);
            this.transform.Rotate(Vector3.right, 90f);
            _result = WhichIsUp();
            if (_result == num)
                return;
        }

        for (int i = 0; i < 4; i++)
        {
            this.transform.Rotate(Vector3.back, 90f);
            this.transform.Rotate(Vector3.right, 90f);
            _result = WhichIsUp();
            if (_result == num)
                return;
        }
    }

    void Update()
    {
        if (bFlying)
        {
            if (Time.time > timerSave)
            {
                // StartFly clears needResult, so the requested result is saved and restored across
                // the restart.
                int keepResult = needResult;
                StartFly(_DropPoint, _numPl);
                needResult = keepResult;
            }
        }
        // If the die lands before 0.65 seconds, this branch is skipped and FindResult applies the
        // requested result later instead.
        if (_needTest == 1 && bFlying && Time.time > timerStart + 0.65f)
        {
            _needTest = 2;
            if (needResult != -1)
            {
                RotateOn(needResult);
            }
        }
        else if (_needTest == 1 || _needTest == 2)
        {
            if (!bFlying && IsSleeping())
            {
                StartCoroutine(FindResult(0f));
                _needTest = 0;
            }
        }
    }

    IEnumerator FindResult(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        if (needResult == -1)
            _result = WhichIsUp();
        else
        {
            RotateOn(needResult);
            needResult = -1;
        }
    }

    void OnCollisionEnter(Collision coll)
    {
        if (coll.collider.gameObject.tag == "Desc")
        {
            bFlying = false;
        }
    }

    private bool IsSleeping()
    {
        var sleep = GetComponent<Rigidbody>().IsSleeping();
        return sleep;
    }

    /// <summary>
    /// Picks the face whose world direction has the largest y. Example: if local up points straight
    /// down, -side.y is 1 for i = 0 and the result is 6.
    /// </summary>
    private int WhichIsUp()
    {
        var mostUpSide = Single.NegativeInfinity;
        var result = -1;
        for (var i = 0; i < 3; i++)
        {
            var side = transform.TransformDirection(_sides[i]);
            if (side.y > mostUpSide)
            {
                result = i + 1;
                mostUpSide = side.y;
            }

            if (-side.y > mostUpSide)
            {
                result = 6 - i;
                mostUpSide = -side.y;
            }
        }
        return result;
    }

    /// <summary>
    /// Converts a requested value to the face number WhichIsUp reports; for example, 2 becomes 6.
    /// Values outside 1 to 6 pass through unchanged.
    /// </summary>
    private int toDiceResult(int num)
    {
        if (num == 1)
            return 4;
        if (num == 2)
            return 6;
        if (num == 3)
            return 5;
        if (num == 4)
            return 2;
        if (num == 5)
            return 1;
        if (num == 6)
            return 3;
        return num;
    }
}
