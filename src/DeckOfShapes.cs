/*
 * Builds and recycles Shape objects from prefabs, either one per prefab or four copies of each
 * with an ident equal to their list position. It shuffles them by random swaps and hands them out
 * one by one. GetNextShape and CreateNextShape advance the same currPrefab cursor, which this
 * class never resets, so a call to either one moves the position the other reads from.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeckOfShapes : MonoBehaviour
{

    public List<GameObject> _prefabShapes;
    private int currPrefab;

    public List<Shape> Shapes;
    public void MixShapes()
    {
        int num = Random.Range(Shapes.Count, Shapes.Count * 3);
        for (int i = 0; i < num; i++)
        {
            int index01 = Random.Range(0, Shapes.Count);
            int index02 = Random.Range(0, Shapes.Count);
            if (index01 != index02)
            {
                Shape card01 = Shapes[index01];
                Shape card02 = Shapes[index02];
                Shapes[index01] = card02;
                Shapes[index02] = card01;
            }
        }
    }

    public void CreateDominoShapes()
    {
        // A fresh list with one hidden shape per prefab is built only when no shapes exist.
        // Otherwise each existing shape is just reset, whatever the prefab count.
        if (Shapes.Count == 0)
        {
            Shapes = new List<Shape>();
            foreach (var prefab in _prefabShapes)
            {
                GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                if (go.name.Contains("(Clone)"))
                    go.name = go.name.Substring(0, go.name.IndexOf("("));
                go.transform.parent = transform;
                Shape card = go.GetComponent<Shape>();
                card.Hide();
                Shapes.Add(card);
            }
        }
        else
        {
            for (int i = 0; i < Shapes.Count; i++)
            {
                Shape form = Shapes[i];
                form.ResetState();
            }
        }
    }

    public Shape GetNextShape()
    {
        // Returns null once the cursor has passed the last shape.
        if (currPrefab >= Shapes.Count) return null;
        Shape card = Shapes[currPrefab];
        currPrefab++;
        return card;
    }

    public Shape CreateNextShape()
    {
        // Instantiates the prefab at the cursor on demand and appends it hidden. Here the cursor
        // indexes prefabs, while in GetNextShape it indexes Shapes.
        if (currPrefab >= _prefabShapes.Count) return null;
        GameObject prefab = _prefabShapes[currPrefab];
        currPrefab++;
        GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        if (go.name.Contains("(Clone)"))
            go.name = go.name.Substring(0, go.name.IndexOf("("));

        go.transform.parent = transform;
        Shape card = go.GetComponent<Shape>();
        card.Hide();
        Shapes.Add(card);
        return card;
    }

    public void CreateMahjongShapes()
    {
        // Reuse is chosen only when exactly four shapes per prefab exist. Ident is then reassigned
        // from the current list position, so after MixShapes the idents follow the shuffled order.
        if (Shapes.Count == _prefabShapes.Count * 4)
        {
            for (int i = 0; i < Shapes.Count; i++)
            {
                Shape form = Shapes[i];
                form.ResetState();
                // ResetState clears ident, which MahjongManager finds wall tiles by.
                form.ident = i;
                form.transform.parent = transform;
            }
        }
        else
        {
            // Prefab order repeats four times, so with 10 prefabs copy j of prefab i gets ident j
            // * 10 + i, covering 0 to 39.
            for (int j = 0; j < 4; j++)
                for (int i = 0; i < _prefabShapes.Count; i++)
                {
                    GameObject prefab = _prefabShapes[i];
                    GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                    if (go.name.Contains("(Clone)"))
                        go.name = go.name.Substring(0, go.name.IndexOf("("));
                    go.transform.parent = transform;
                    Shape form = go.GetComponent<Shape>();
                    form.ident = Shapes.Count;
                    form.Hide();
                    Shapes.Add(form);
                }
        }
    }
}
