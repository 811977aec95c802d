// Stand-in for Fyber (SponsorPay): the offer wall opens and closes at once; a coin request answers no new coins.
using System;
using UnityEngine;

namespace SponsorPay
{
	public class SuccessfulCurrencyResponse
	{
		public string CurrencyName { get; set; }
		public double DeltaOfCoins { get; set; }
	}

	public class RequestError
	{
		public string Type { get; set; }
		public string Code { get; set; }
		public string Message { get; set; }
	}

	public class SponsorPayPlugin
	{
		/// <summary>
		/// Never raised in this stub, nor OnDeltaOfCoinsRequestFailed; the SDK raises both on
		/// errors.
		/// </summary>
		public event Action<string> OnNativeExceptionReceived;
		public event Action<string> OnOfferWallResultReceived;
		public event Action<SuccessfulCurrencyResponse> OnSuccessfulCurrencyRequestReceived;
		public event Action<RequestError> OnDeltaOfCoinsRequestFailed;

		string currencyName = "coins";

		public string Start(string appId, string userId, string securityToken)
		{
			return "credentials:" + appId + ":" + (userId ?? "anonymous");
		}

		public void EnableLogging(bool shouldEnableLogging)
		{
			Debug.Log("Fyber: logging " + shouldEnableLogging);
		}

		public void LaunchOfferWall(string currencyName)
		{
			this.currencyName = currencyName;
			Debug.Log("Fyber: offer wall opened for " + currencyName);
			Later.Run(() => OnOfferWallResultReceived?.Invoke("CLOSE_FINISHED"));
		}

		public void RequestNewCoins()
		{
			Later.Run(() => OnSuccessfulCurrencyRequestReceived?.Invoke(new SuccessfulCurrencyResponse { CurrencyName = currencyName, DeltaOfCoins = 0 }));
		}
	}
}

public class SponsorPayPluginMonoBehaviour : MonoBehaviour
{
	public static SponsorPay.SponsorPayPlugin PluginInstance = new SponsorPay.SponsorPayPlugin();
}
