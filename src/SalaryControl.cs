/*
 * Passes an assigned salary on to the counter's number.
 */
using UnityEngine;

public class SalaryControl : MonoBehaviour 
{
	public long salary { set { counter.number = value; } }
	public Counter counter;
}	
