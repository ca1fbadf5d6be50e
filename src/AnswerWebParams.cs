/*
 * Plain holder for a single text string, left null until set.
 */
using UnityEngine;

public class AnswerWebParams
{	
	public string text=null;
}
