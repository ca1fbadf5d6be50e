/*
 * Keeps a deck of Card objects built from prefabs under this object, reshuffles it by random
 * pairwise swaps, sorts a card list by its _type value, and looks cards up by type through fixed
 * positions. CreateCards must run before the other members, since they all read Cards. Both lookup
 * methods assume Cards is still in prefab order, 8 per suit for the 32-card layout and 9 per suit
 * for the 36-card one, so calling MixCards first changes which card each type returns.
 */
using System.Collections.Generic;
using UnityEngine;

public class Deck : MonoBehaviour
{

    /// <summary>
    /// Templates that CreateCards instantiates; their order fixes the order of Cards and so the
    /// slots both lookup methods read.
    /// </summary>
    public List<GameObject> _prefabCards;
    public List<Card> Cards;

    public void CreateCards()
    {
        // Reuse path: when the card count already equals the prefab count, the instances are reset
        // and reattached instead of being created again.
        if (Cards.Count == _prefabCards.Count)
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                Card card = Cards[i];
                card.ResetState();
                card.transform.parent = transform;
            }
        }
        else
        {
            // Creation path appends one card per prefab to whatever Cards already holds, keeping
            // prefab order.
            for (int i = 0; i < _prefabCards.Count; i++)
            {
                GameObject prefab = _prefabCards[i];
                GameObject go = Instantiate(prefab, transform.position, Quaternion.identity) as GameObject;
                // Instantiate names copies like "Name(Clone)". The name is cut at its first "(",
                // so a prefab whose own name contains a parenthesis is shortened there too.
                if (go.name.Contains("(Clone)"))
                    go.name = go.name.Substring(0, go.name.IndexOf("("));
                go.transform.parent = transform;
                Card card = go.GetComponent<Card>();
                Cards.Add(card);
            }
        }
    }

    public void MixCards()
    {
        // Unity's integer Random.Range excludes the upper bound, so 32 cards get 32 to 95 swap
        // attempts. Draws where both indices match do nothing, so the real number of swaps is
        // lower.
        int num = Random.Range(Cards.Count, Cards.Count * 3);
        for (int i = 0; i < num; i++)
        {
            int index01 = Random.Range(0, Cards.Count);
            int index02 = Random.Range(0, Cards.Count);
            if (index01 != index02)
            {
                Card card01 = Cards[index01];
                Card card02 = Cards[index02];
                Cards[index01] = card02;
                Cards[index02] = card01;
            }
        }
    }

    /// <summary>
    /// In-place quicksort over cards[first..last] by ascending _type, with the middle element's
    /// type as pivot. Call it with 0 and cards.Count - 1; an empty list then gives last = -1 and an
    /// immediate return. It reorders the list passed in, which need not be Cards.
    /// </summary>
    public void SortingCards(List<Card> cards, int first, int last)
    {
        if (first == last || last < 0) return; //have only 0 or 1 card
        int i = first;
        int j = last;
        GlobalData.CARD middle = cards[(first + last) / 2]._type;
        // Hoare-style partition: i stops at a type not below the pivot, j at one not above it, and
        // that pair is swapped. Example: types [5, 1, 3] with pivot 1 swap positions 0 and 1 to
        // give [1, 5, 3], leaving i = 1 and j = 0, so only the range 1..2 is sorted further.
        while (i <= j)
        {
            while (cards[i]._type < middle)
                i++;
            while (cards[j]._type > middle)
                j--;
            if (i <= j)
            {
                Card buffCard = cards[i];
                cards[i] = cards[j];
                cards[j] = buffCard;
                i++;
                j--;
            }
        }
        // Each side is recursed into only while it still holds at least two elements.
        if (first < j)
            SortingCards(cards, first, j);
        if (i < last)
            SortingCards(cards, i, last);
    }

    /// <summary>
    /// Maps a type to a fixed slot. Suits in the order c, d, h, s take 8 slots each, and ranks 7 to
    /// A take offsets 0 to 7, so h_10 gives 2 * 8 + 3 = 19. Types outside this set leave card null,
    /// which is logged and returned; a Cards list shorter than 32 throws for the later slots.
    /// </summary>
    public Card GetCard32(GlobalData.CARD type)
    {
        Card card = null;
        if (type == GlobalData.CARD.c_7)
            card = Cards[0];
        else if (type == GlobalData.CARD.c_8)
            card = Cards[1];
        else if (type == GlobalData.CARD.c_9)
            card = Cards[2];
        else if (type == GlobalData.CARD.c_10)
            card = Cards[3];
        else if (type == GlobalData.CARD.c_j)
            card = Cards[4];
        else if (type == GlobalData.CARD.c_q)
            card = Cards[5];
        else if (type == GlobalData.CARD.c_k)
            card = Cards[6];
        else if (type == GlobalData.CARD.c_a)
            card = Cards[7];
        else if (type == GlobalData.CARD.d_7)
            card = Cards[8];
        else if (type == GlobalData.CARD.d_8)
            card = Cards[9];
        else if (type == GlobalData.CARD.d_9)
            card = Cards[10];
        else if (type == GlobalData.CARD.d_10)
            card = Cards[11];
        else if (type == GlobalData.CARD.d_j)
            card = Cards[12];
        else if (type == GlobalData.CARD.d_q)
            card = Cards[13];
        else if (type == GlobalData.CARD.d_k)
            card = Cards[14];
        else if (type == GlobalData.CARD.d_a)
            card = Cards[15];
        else if (type == GlobalData.CARD.h_7)
            card = Cards[16];
        else if (type == GlobalData.CARD.h_8)
            card = Cards[17];
        else if (type == GlobalData.CARD.h_9)
            card = Cards[18];
        else if (type == GlobalData.CARD.h_10)
            card = Cards[19];
        else if (type == GlobalData.CARD.h_j)
            card = Cards[20];
        else if (type == GlobalData.CARD.h_q)
            card = Cards[21];
        else if (type == GlobalData.CARD.h_k)
            card = Cards[22];
        else if (type == GlobalData.CARD.h_a)
            card = Cards[23];
        else if (type == GlobalData.CARD.s_7)
            card = Cards[24];
        else if (type == GlobalData.CARD.s_8)
            card = Cards[25];
        else if (type == GlobalData.CARD.s_9)
            card = Cards[26];
        else if (type == GlobalData.CARD.s_10)
            card = Cards[27];
        else if (type == GlobalData.CARD.s_j)
            card = Cards[28];
        else if (type == GlobalData.CARD.s_q)
            card = Cards[29];
        else if (type == GlobalData.CARD.s_k)
            card = Cards[30];
        else if (type == GlobalData.CARD.s_a)
            card = Cards[31];
        if (card == null)
            Debug.Log("GetCardDeberch: card = null by type:" + type.ToString());
        return card;
    }

    /// <summary>
    /// Same lookup for a 36-card layout with ranks 6 to A and 9 slots per suit, so d_8 gives 1 * 9
    /// + 2 = 11. The slots differ from GetCard32, so the caller must pick the method that matches
    /// the deck CreateCards built.
    /// </summary>
    public Card GetСard36(GlobalData.CARD type)
    {
        Card card = null;
        if (type == GlobalData.CARD.c_6)
            card = Cards[0];
        else if (type == GlobalData.CARD.c_7)
            card = Cards[1];
        else if (type == GlobalData.CARD.c_8)
            card = Cards[2];
        else if (type == GlobalData.CARD.c_9)
            card = Cards[3];
        else if (type == GlobalData.CARD.c_10)
            card = Cards[4];
        else if (type == GlobalData.CARD.c_j)
            card = Cards[5];
        else if (type == GlobalData.CARD.c_q)
            card = Cards[6];
        else if (type == GlobalData.CARD.c_k)
            card = Cards[7];
        else if (type == GlobalData.CARD.c_a)
            card = Cards[8];
        else if (type == GlobalData.CARD.d_6)
            card = Cards[9];
        else if (type == GlobalData.CARD.d_7)
            card = Cards[10];
        else if (type == GlobalData.CARD.d_8)
            card = Cards[11];
        else if (type == GlobalData.CARD.d_9)
            card = Cards[12];
        else if (type == GlobalData.CARD.d_10)
            card = Cards[13];
        else if (type == GlobalData.CARD.d_j)
            card = Cards[14];
        else if (type == GlobalData.CARD.d_q)
            card = Cards[15];
        else if (type == GlobalData.CARD.d_k)
            card = Cards[16];
        else if (type == GlobalData.CARD.d_a)
            card = Cards[17];
        else if (type == GlobalData.CARD.h_6)
            card = Cards[18];
        else if (type == GlobalData.CARD.h_7)
            card = Cards[19];
        else if (type == GlobalData.CARD.h_8)
            card = Cards[20];
        else if (type == GlobalData.CARD.h_9)
            card = Cards[21];
        else if (type == GlobalData.CARD.h_10)
            card = Cards[22];
        else if (type == GlobalData.CARD.h_j)
            card = Cards[23];
        else if (type == GlobalData.CARD.h_q)
            card = Cards[24];
        else if (type == GlobalData.CARD.h_k)
            card = Cards[25];
        else if (type == GlobalData.CARD.h_a)
            card = Cards[26];
        else if (type == GlobalData.CARD.s_6)
            card = Cards[27];
        else if (type == GlobalData.CARD.s_7)
            card = Cards[28];
        else if (type == GlobalData.CARD.s_8)
            card = Cards[29];
        else if (type == GlobalData.CARD.s_9)
            card = Cards[30];
        else if (type == GlobalData.CARD.s_10)
            card = Cards[31];
        else if (type == GlobalData.CARD.s_j)
            card = Cards[32];
        else if (type == GlobalData.CARD.s_q)
            card = Cards[33];
        else if (type == GlobalData.CARD.s_k)
            card = Cards[34];
        else if (type == GlobalData.CARD.s_a)
            card = Cards[35];
        if (card == null)
            Debug.Log("GetCardDeberch: card = null by type:" + type.ToString());
        return card;
    }
}
