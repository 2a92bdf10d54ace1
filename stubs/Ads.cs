// Plain stand-ins for the Google Mobile Ads and Chartboost SDKs: no network. Loading or caching
// an ad makes it ready at once; showing one prints it and uses it up.
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom }

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class InterstitialAd
	{
		readonly string _Name;
		bool _Loaded;

		public InterstitialAd(string adUnitId) { _Name = GetType().Name + " " + adUnitId; }

		public void LoadAd(AdRequest request) => _Loaded = true;

		public bool IsLoaded() => _Loaded;

		public void Show()
		{
			if (_Loaded)
				Debug.Log("ad: " + _Name);
			_Loaded = false;
		}
	}

	public class BannerView : InterstitialAd
	{
		public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId) { }
	}
}

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation();
	}

	public static class Chartboost
	{
		static readonly HashSet<CBLocation> _Cached = new HashSet<CBLocation>();

		public static void cacheInterstitial(CBLocation location) => _Cached.Add(location);

		public static bool hasInterstitial(CBLocation location) => _Cached.Contains(location);

		public static void showInterstitial(CBLocation location)
		{
			if (_Cached.Remove(location))
				Debug.Log("ad: Chartboost interstitial");
		}
	}
}
