/*
 * Pairs a Card with a GlobalData.CARD value, starting as null and NoType.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
using DG.Tweening;

internal class SendToHod
{
    public Card cardTos;
    public GlobalData.CARD typeBack;
    public SendToHod()
    {
        cardTos = null;
        typeBack = GlobalData.CARD.NoType;
    }
}
