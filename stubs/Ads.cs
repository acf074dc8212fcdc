// Plain stand-ins for the two ad SDKs that GameScript calls: Google Mobile Ads
// (GoogleMobileAds.Api) and i-mobile (IMobileSdkAdsUnityPlugin). No ad is fetched:
// each prints what it would show.
using System;

namespace GoogleMobileAds.Api {

	public class AdSize {
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public enum AdPosition { Top }

	public class AdRequest {
		public class Builder {
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView {
		string unitId;
		AdPosition position;

		public BannerView( string adUnitId, AdSize adSize, AdPosition adPosition ) {
			unitId = adUnitId;
			position = adPosition;
		}

		public void LoadAd( AdRequest request ) {
			Console.WriteLine( "ad: banner " + unitId + " at the " + position.ToString().ToLower() );
		}
	}
}

public static class IMobileSdkAdsUnityPlugin {
	static System.Collections.Generic.HashSet<string> started = new System.Collections.Generic.HashSet<string>();

	public static void registerFullScreen( string publisherId, string mediaId, string spotId ) {
	}

	public static void start( string spotId ) {
		started.Add( spotId );
	}

	public static void show( string spotId ) {
		if ( started.Contains( spotId ) ) Console.WriteLine( "ad: full-screen " + spotId );
	}
}
