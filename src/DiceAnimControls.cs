/*
 * Shows a dice roll by playing prerecorded animation clips on two dice. _anims is laid out in
 * groups of stepAnim (4) clips per die value, so value v uses indices (v - 1) * 4 to v * 4 - 1.
 * The PlayAnim overloads place and rotate the two dice parents at one of two positions. Playing
 * then picks one clip per die from the matching groups and plays it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiceAnimControls : MonoBehaviour
{
    /// <summary>
    /// Flips how player numbers map to positions: the first overload swaps them when this is true,
    /// the second when it is false.
    /// </summary>
    public bool b2Dor3D;

    public Transform tr01Parent;
    public GameObject _dice01;
    public Transform tr02Parent;
    public GameObject _dice02;
    public Transform _tpDicePos01;
    public Transform _tpDicePos02;

    public AnimationClip[] _anims;
    private int stepAnim = 4;

    public void PlayAnim(int needAnim01, int numPl01, int needAnim_02, int numPl02)
    {
        if (b2Dor3D)
        {
            // Example: numPl01 = 1 becomes 2 and any other value becomes 1; numPl02 = 2 becomes 1
            // and any other value becomes 2.
            numPl01 = numPl01 == 1 ? 2 : 1;
            numPl02 = numPl02 == 2 ? 1 : 2;
        }

        // Player 1 uses _tpDicePos01 and every other value uses _tpDicePos02. Here each die picks
        // its own side, shifted 0.2 left along x.
        Vector3 pos = numPl01 == 1 ? _tpDicePos01.position : _tpDicePos02.position;//new position
        tr01Parent.position = pos - new Vector3(0.2f, 0f, 0f);
        tr01Parent.eulerAngles = numPl01 == 2 ? new Vector3(90, 0, 0) : new Vector3(90, -180, 0);

        pos = numPl02 == 1 ? _tpDicePos01.position : _tpDicePos02.position;
        tr02Parent.position = pos - new Vector3(0.2f, 0f, 0f);
        tr02Parent.eulerAngles = numPl02 == 2 ? new Vector3(90, 0, 0) : new Vector3(90, -180, 0);

        Playing(needAnim01, needAnim_02);
    }

    /// <summary>
    /// Both dice go to one player's position, 0.6 apart along x, with the same rotation.
    /// </summary>
    public void PlayAnim(int needAnim01, int needAnim02, int numPl)
    {
        if (!b2Dor3D)
        {
            // Swaps 1 and 2 and leaves other values as they are.
            numPl = numPl == 1 ? 2 : numPl == 2 ? 1 : numPl;
        }

        Vector3 pos = numPl == 1 ? _tpDicePos01.position : _tpDicePos02.position;//new position

        tr01Parent.position = pos - new Vector3(0.4f, 0f, 0f);
        // The rotation rule is the reverse of the other overload: here (90, 0, 0) goes with player
        // 1.
        tr01Parent.eulerAngles = numPl == 1 ? new Vector3(90, 0, 0) : new Vector3(90, -180, 0);
        tr02Parent.position = pos + new Vector3(0.2f, 0f, 0f);
        tr02Parent.eulerAngles = tr01Parent.eulerAngles;
        Playing(needAnim01, needAnim02);
    }

    /// <summary>
    /// Selects and plays one clip per die. In the distinct-values branch, a value outside 1 to 6
    /// leaves its index at 0.
    /// </summary>
    private void Playing(int needAnim01, int needAnim02)
    {
        AnimationClip anim01 = _anims[0];
        AnimationClip anim02 = _anims[0];

        if (needAnim01 != needAnim02)
        {
            int num = 0;
            int num1 = 0;
            // Example: value 3 draws from Range(8, 12), giving indices 8 to 11 because the upper
            // bound is excluded.
            if (needAnim01 == 1) num = UnityEngine.Random.Range(0, stepAnim * 1);
            else if (needAnim01 == 2) num = UnityEngine.Random.Range(stepAnim * 1, stepAnim * 2);
            else if (needAnim01 == 3) num = UnityEngine.Random.Range(stepAnim * 2, stepAnim * 3);
            else if (needAnim01 == 4) num = UnityEngine.Random.Range(stepAnim * 3, stepAnim * 4);
            else if (needAnim01 == 5) num = UnityEngine.Random.Range(stepAnim * 4, stepAnim * 5);
            else if (needAnim01 == 6) num = UnityEngine.Random.Range(stepAnim * 5, stepAnim * 6);
            if (needAnim02 == 1) num1 = UnityEngine.Random.Range(0, stepAnim * 1);
            else if (needAnim02 == 2) num1 = UnityEngine.Random.Range(stepAnim * 1, stepAnim * 2);
            else if (needAnim02 == 3) num1 = UnityEngine.Random.Range(stepAnim * 2, stepAnim * 3);
            else if (needAnim02 == 4) num1 = UnityEngine.Random.Range(stepAnim * 3, stepAnim * 4);
            else if (needAnim02 == 5) num1 = UnityEngine.Random.Range(stepAnim * 4, stepAnim * 5);
            else if (needAnim02 == 6) num1 = UnityEngine.Random.Range(stepAnim * 5, stepAnim * 6);

            // Redraws both indices while the pair is one of five listed index combinations, so
            // those clip pairs never play together. Each listed pair has value 1 or 5 for the
            // first die and value 2 or 6 for the second.
            while (num == 0 && num1 == 7 || num == 0 && num1 == 5 || num == 0 && num1 == 22 || num == 17 && num1 == 5 || num == 17 && num1 == 22)
            {
                if (needAnim01 == 1) num = UnityEngine.Random.Range(0, stepAnim * 1);
                else if (needAnim01 == 2) num = UnityEngine.Random.Range(stepAnim * 1, stepAnim * 2);
                else if (needAnim01 == 3) num = UnityEngine.Random.Range(stepAnim * 2, stepAnim * 3);
                else if (needAnim01 == 4) num = UnityEngine.Random.Range(stepAnim * 3, stepAnim * 4);
                else if (needAnim01 == 5) num = UnityEngine.Random.Range(stepAnim * 4, stepAnim * 5);
                else if (needAnim01 == 6) num = UnityEngine.Random.Range(stepAnim * 5, stepAnim * 6);
                if (needAnim02 == 1) num1 = UnityEngine.Random.Range(0, stepAnim * 1);
                else if (needAnim02 == 2) num1 = UnityEngine.Random.Range(stepAnim * 1, stepAnim * 2);
                else if (needAnim02 == 3) num1 = UnityEngine.Random.Range(stepAnim * 2, stepAnim * 3);
                else if (needAnim02 == 4) num1 = UnityEngine.Random.Range(stepAnim * 3, stepAnim * 4);
                else if (needAnim02 == 5) num1 = UnityEngine.Random.Range(stepAnim * 4, stepAnim * 5);
                else if (needAnim02 == 6) num1 = UnityEngine.Random.Range(stepAnim * 5, stepAnim * 6);
            }
            anim01 = _anims[num];
            anim02 = _anims[num1];
        }
        else if (needAnim01 == needAnim02)
        {
            // Equal values share one group. The loop below redraws until the second die gets a
            // different clip from the first, so the two dice never animate identically.
            int numFrom = 0, numTo = 0;
            if (needAnim01 == 1)
            {
                numFrom = 0 * stepAnim;
                numTo = 1 * stepAnim;
            }
            else if (needAnim01 == 2)
            {
                numFrom = 1 * stepAnim;
                numTo = 2 * stepAnim;
            }
            else if (needAnim01 == 3)
            {
                numFrom = 2 * stepAnim;
                numTo = 3 * stepAnim;
            }
            else if (needAnim01 == 4)
            {
                numFrom = 3 * stepAnim;
                numTo = 4 * stepAnim;
            }
            else if (needAnim01 == 5)
            {
                numFrom = 4 * stepAnim;
                numTo = 5 * stepAnim;
            }
            else if (needAnim01 == 6)
            {
                numFrom = 5 * stepAnim;
                numTo = 6 * stepAnim;
            }
            int num = UnityEngine.Random.Range(numFrom, numTo);
            int num1 = num;
            while (num == num1)
            {
                num1 = UnityEngine.Random.Range(numFrom, numTo);
            }
            anim01 = _anims[num];
            anim02 = _anims[num1];
        }
        // Each clip is added under its own name before being played by that name.
        _dice01.GetComponent<Animation>().AddClip(anim01, anim01.name);
        _dice01.GetComponent<Animation>().Play(anim01.name);

        _dice02.GetComponent<Animation>().AddClip(anim02, anim02.name);
        _dice02.GetComponent<Animation>().Play(anim02.name);
    }
}
