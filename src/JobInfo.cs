/*
 * Serializable pay terms of one job, kept by key in PlayerData.jobs.
 */
using System;

[Serializable]
public class JobInfo
{
	public int daysToPay;
	public long payAmmount;
	public int payInterval;
}
