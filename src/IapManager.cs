/*
 * Grants in-game currency and item bundles for paid products. A purchase starts either through the
 * Android Java class called in BuyConsumable or through the Unity IAP controller in BuyProductID.
 * Delivery always goes through ProcessPurchase, which OnIapSuccess also calls with arguments built
 * from the plug-in's product id. ProcessPurchase matches the id against the PID_ constants and
 * adds gems, gold or stars through Globals and items through DataManager. Amounts come from
 * s_productInfo when it has an entry for the id and from fixed fallback numbers when it does not.
 * Only the s_productInfo path reports the price and shows a popup.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class IapManager : StaticObject, IStoreListener
{
	/// <summary>
	/// Set by OnDestroy and never cleared in this class, so once any IapManager is destroyed,
	/// instance() returns null for the rest of the run.
	/// </summary>
	private static bool s_appIsQuitting = false;
	/// <summary>
	/// Created on the first instance() call and reused after that; OnDestroy does not reset it.
	/// </summary>
	private static IapManager s_instance = null;

	/// <summary>
	/// Keyed by product id. ProcessPurchase reads fValue and fValue2 as grant amounts, and
	/// OnIapSuccess reads nPrice. A missing key sends ProcessPurchase down the fallback branch with
	/// hard-coded amounts and no report or popup.
	/// </summary>
	public static Dictionary<string, _ItemInfo> s_productInfo = new Dictionary<string, _ItemInfo>();

	/// <summary>
	/// Product ids that ProcessPurchase compares ordinally, so case and every character must match
	/// the store id exactly. Each is also the key used for s_productInfo. They are static and not
	/// readonly, so changing one changes both the match and the lookup.
	/// </summary>
	public static string PID_DIA_200 = "wd.hdk.dia200";
	public static string PID_DIA_500 = "wd.hdk.dia500";
	public static string PID_DIA_1000 = "wd.hdk.dia1000";
	public static string PID_DIA_3000 = "wd.hdk.dia3000";
	public static string PID_DIA_5000 = "wd.hdk.dia5000";
	public static string PID_DIA_10000 = "wd.hdk.dia10000";

	/// <summary>
	/// Pack ids; ProcessPurchase has one branch per constant here, and there is no constant between
	/// package7 and package9.
	/// </summary>
	public static string PID_PACK_1 = "wd.hdk.package1";
	public static string PID_PACK_2 = "wd.hdk.package2";
	public static string PID_PACK_3 = "wd.hdk.package3";
	public static string PID_PACK_4 = "wd.hdk.package4";
	public static string PID_PACK_5 = "wd.hdk.package5";
	public static string PID_PACK_6 = "wd.hdk.package6";
	public static string PID_PACK_7 = "wd.hdk.package7";
	public static string PID_PACK_9 = "wd.hdk.package9";
	public static string PID_PACK_10 = "wd.hdk.package10";
	public static string PID_PACK_11 = "wd.hdk.package11";
	public static string PID_PACK_12 = "wd.hdk.package12";


	/// <summary>
	/// Lazy singleton accessor. Callers must handle null, which it returns once s_appIsQuitting is
	/// set. This keeps a new GameObject from being created while objects are being torn down.
	/// </summary>
	public static IapManager instance()
	{
		if (s_appIsQuitting == true)
		{
			return null;
		}

		if (null == s_instance)
		{
			// Unity runs Awake inside AddComponent, before AddComponent returns. So _Awake runs
			// while s_instance is still null, and anything it calls must not call instance(), or a
			// second IapManager object would be created.
			GameObject g = new GameObject();
			g.name = "IapManager";
			s_instance = g.AddComponent (typeof(IapManager)) as IapManager;
		}

		return s_instance;
	}

	/// <summary>
	/// Hands start-up to _Awake inherited from StaticObject.
	/// </summary>
	void Awake()
	{
		_Awake ();
	}

	void Start () {
	}

	/// <summary>
	/// Runs when this component is destroyed, whether at quit or by an explicit Destroy. Either
	/// way, later instance() calls return null.
	/// </summary>
	void OnDestroy()
	{
		s_appIsQuitting = true;
	}

	/// <summary>
	/// Static, so every IapManager shares the same controller and extension provider. IsInitialized
	/// treats both being non-null as ready.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;


	public void InitializePurchasing() 
	{
	}


	/// <summary>
	/// Both references must be set; if only one is set, purchases through BuyProductID are refused.
	/// </summary>
	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// Looks up a Product by id on the shared controller. Unlike BuyProductID it does not check
	/// IsInitialized first, so call it only after m_StoreController has been set.
	/// </summary>
	public Product GetProductInfo(string _id)
	{
		return m_StoreController.products.WithID (_id);
	}

	/// <summary>
	/// Starts a purchase through the Android Java class rather than the Unity IAP controller. The
	/// method returns as soon as the static call returns, and the purchase result is not seen here.
	/// OnIapSuccess takes the plug-in's answer for a paid product.
	/// </summary>
	public void BuyConsumable(string productId)
	{
		AndroidJavaClass m_class = new AndroidJavaClass ("com.quararix.toutiaoads.MyIap");

		// CallStatic takes its Java arguments as an object array, so the id is packed as its
		// single element.
		object[] args = new object[1];

		args [0] = productId;

		m_class.CallStatic ("buy", args);
	}

	/// <summary>
	/// Starts a purchase through the Unity IAP controller; it has three outcomes: initiate, refuse
	/// because the product is missing or unavailable, or refuse because the controller is not
	/// ready. Refusals only log, so the player sees nothing.
	/// </summary>
	void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);

			// WithID yields null for an id the controller does not know; availableToPurchase must
			// also be true before a purchase is started.
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// Asynchronous: Unity IAP later answers through ProcessPurchase on success or
				// OnPurchaseFailed on failure, not through a return value here.
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	public void RestorePurchases()
	{	
	}


	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
	}


	/// <summary>
	/// Unity IAP calls this if store set-up fails; it only logs the reason, and the controller
	/// fields stay unset.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	/// <summary>
	/// Logs the restore outcome flag it is given; it changes no state.
	/// </summary>
	private static void OnRestoreResult(bool result)
	{
		Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
	}

	/// <summary>
	/// Grants the goods for one purchased product id; every branch, including an unknown id,
	/// returns Complete. Each branch has two paths: with an s_productInfo entry it uses the
	/// configured amounts, calls ReportPurchase and shows a localized popup. Without one it grants
	/// fixed amounts silently.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// Gem packs add fValue + fValue2 as gems, truncated to int. For example, fValue 200 and
		// fValue2 20 give 220 gems, and fValue 199.9 with fValue2 0 gives 199.
		if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_200, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

			if (s_productInfo.ContainsKey(PID_DIA_200))
			{
				int ceachType = (int)(s_productInfo[PID_DIA_200].fValue + s_productInfo[PID_DIA_200].fValue2);
				Globals.instance().curGems += ceachType;

                // localizedPrice is a decimal, cast to float for the report, alongside the
                // product's ISO currency code.
                FacebookManager.instance().ReportPurchase(PID_DIA_200, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                // The popup shows the localized gem label followed by the granted count, for
                // example the label plus " 220", in quotes above the success text.
                string msg = LocalTextLoader.instance().get_string("ui_gem") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				// Without configured values, the gem count is the number in the product id.
				Globals.instance().curGems += 200;			
			}
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_500, StringComparison.Ordinal))
		{
			// Same steps as the 200-gem branch with this product's entry; the fallback grant is
			// 500 gems.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_DIA_500))
			{
				int ceachType = (int)(s_productInfo[PID_DIA_500].fValue + s_productInfo[PID_DIA_500].fValue2);
				Globals.instance().curGems += ceachType;

                FacebookManager.instance().ReportPurchase(PID_DIA_500, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("ui_gem") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				Globals.instance().curGems += 500;			
			}
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_1000, StringComparison.Ordinal))
		{
			// Same steps as the 200-gem branch; the fallback grant is 1000 gems.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_DIA_1000))
			{
				int ceachType = (int)(s_productInfo[PID_DIA_1000].fValue + s_productInfo[PID_DIA_1000].fValue2);
				Globals.instance().curGems += ceachType;

                FacebookManager.instance().ReportPurchase(PID_DIA_1000, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("ui_gem") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				Globals.instance().curGems += 1000;			
			}
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_3000, StringComparison.Ordinal))
		{
			// Same steps as the 200-gem branch; the fallback grant is 3000 gems.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_DIA_3000))
			{
				int ceachType = (int)(s_productInfo[PID_DIA_3000].fValue + s_productInfo[PID_DIA_3000].fValue2);
				Globals.instance().curGems += ceachType;

                FacebookManager.instance().ReportPurchase(PID_DIA_3000, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("ui_gem") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				Globals.instance().curGems += 3000;			
			}
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_5000, StringComparison.Ordinal))
		{
			// Same steps as the 200-gem branch; the fallback grant is 5000 gems.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_DIA_5000))
			{
				int ceachType = (int)(s_productInfo[PID_DIA_5000].fValue + s_productInfo[PID_DIA_5000].fValue2);
				Globals.instance().curGems += ceachType;

                FacebookManager.instance().ReportPurchase(PID_DIA_5000, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("ui_gem") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				Globals.instance().curGems += 5000;			
			}
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_10000, StringComparison.Ordinal))
		{
			// Same steps as the 200-gem branch; the fallback grant is 10000 gems.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_DIA_10000))
			{
				int ceachType = (int)(s_productInfo[PID_DIA_10000].fValue + s_productInfo[PID_DIA_10000].fValue2);
				Globals.instance().curGems += ceachType;

                FacebookManager.instance().ReportPurchase(PID_DIA_10000, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("ui_gem") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				Globals.instance().curGems += 10000;			
			}
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_1, StringComparison.Ordinal))
		{
			// Packs split the two values: fValue becomes gems and fValue2 becomes gold, each
			// truncated to int. For example, fValue 300 and fValue2 10000 add 300 gems and 10000
			// gold. The item grants are the same in both paths; only the currency source, report
			// and popup differ.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_1))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_1].fValue);
				Globals.instance().curGems += ceachType;

				// ceachType is reused, so after this line it holds the gold amount, not the gem
				// amount.
				ceachType = (int)(s_productInfo[PID_PACK_1].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(3, "Hero", 1, 0));
				// save_etc is called after the add_item calls, so both items are added before it
				// runs.
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_1, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_1");
				// Pack popups show the pack's localized title rather than an amount.
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				// Fallback amounts for this pack: 300 gems and 10000 gold.
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(3, "Hero", 1, 0));
				DataManager.instance().save_etc();
			}

			// Runs after either path so the shop's hero list reflects the items just added.
			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_2, StringComparison.Ordinal))
		{
			// Same steps as pack 1, with a different item id in the second add_item call; the
			// fallback is 300 gems and 10000 gold.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_2))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_2].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_2].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(4, "Hero", 1, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_2, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_2");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(4, "Hero", 1, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_3, StringComparison.Ordinal))
		{
			// Same pattern, granting two item entries with count 10 each; the fallback is smaller,
			// 100 gems and 2000 gold.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_3))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_3].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_3].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(14, "HonPiece", 10, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(1, "HonPiece", 10, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_3, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_3");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 100;			
				Globals.instance().curGold += 2000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(14, "HonPiece", 10, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(1, "HonPiece", 10, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_4, StringComparison.Ordinal))
		{
			// Same pattern with a single item entry; the fallback is 300 gems and 10000 gold.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_4))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_4].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_4].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(13, "Mercenary", 1, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_4, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_4");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(13, "Mercenary", 1, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_5, StringComparison.Ordinal))
		{
			// Same pattern with a single item entry; the fallback is 300 gems and 10000 gold.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_5))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_5].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_5].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(14, "Mercenary", 1, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_5, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_5");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(14, "Mercenary", 1, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_6, StringComparison.Ordinal))
		{
			// Same pattern as pack 4, plus a purchase marker for this pack.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_6))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_6].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_6].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(7, "Mercenary", 1, 0));
				DataManager.instance().save_etc();

				// The BuyPackage6 marker is written and saved with save_etc_data3 only on the
				// s_productInfo path; the fallback path grants the goods without setting it.
				DataManager.instance().m_userData.m_seure["BuyPackage6"] = "1";
				DataManager.instance().save_etc_data3(true);

                FacebookManager.instance().ReportPurchase(PID_PACK_6, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_6");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(7, "Mercenary", 1, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_7, StringComparison.Ordinal))
		{
			// Same pattern with a single item entry of count 10; the fallback is 300 gems and
			// 10000 gold.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_7))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_7].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_7].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(21, "HonPiece", 10, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_7, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_7");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(21, "HonPiece", 10, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_9, StringComparison.Ordinal))
		{
			// Same pattern with a single item entry; the fallback is 300 gems and 10000 gold.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_9))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_9].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_9].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(11, "Mercenary", 1, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_9, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_9");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(11, "Mercenary", 1, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_10, StringComparison.Ordinal))
		{
			// Same item grants as packs 1 and 2 with a different second item id.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_10))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_10].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_10].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(5, "Hero", 1, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_10, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                // The title is followed by ceachType, which here holds the fValue2 gold amount.
                // This branch passes "popupGemBuy" as the popup's last argument, where the other
                // packs pass "popupPackageBuy".
                string msg = LocalTextLoader.instance().get_string("package_title_10") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(15, "Food", 3, 0));
				DataManager.instance().m_userData.add_item(new ItemUserData(5, "Hero", 1, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_11, StringComparison.Ordinal))
		{
			// Differs from the other packs: fValue is added to curStar rather than curGems, and
			// this branch never calls refresh_hero_list.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_11))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_11].fValue);
				Globals.instance().curStar += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_11].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(5, "InGame", 3, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_11, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                // As in pack 10, the appended number is the fValue2 gold amount, and the popup
                // uses "popupGemBuy".
                string msg = LocalTextLoader.instance().get_string("package_title_11") + " " + ceachType;
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupGemBuy");
			}
			else
			{
				// Fallback for this pack: 20 stars and 15000 gold.
				Globals.instance().curStar += 20;			
				Globals.instance().curGold += 15000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(5, "InGame", 3, 0));
				DataManager.instance().save_etc();
			}
		}
		else if (String.Equals(args.purchasedProduct.definition.id, PID_PACK_12, StringComparison.Ordinal))
		{
			// Same pattern with a single item entry of count 10; the fallback is 300 gems and
			// 10000 gold.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			if (s_productInfo.ContainsKey(PID_PACK_12))
			{
				int ceachType = (int)(s_productInfo[PID_PACK_12].fValue);
				Globals.instance().curGems += ceachType;

				ceachType = (int)(s_productInfo[PID_PACK_12].fValue2);
				Globals.instance().curGold += ceachType;

				DataManager.instance().m_userData.add_item(new ItemUserData(4, "HonPiece", 10, 0));
				DataManager.instance().save_etc();

                FacebookManager.instance().ReportPurchase(PID_PACK_12, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);

                string msg = LocalTextLoader.instance().get_string("package_title_12");
				PopupOkCancel.instance().show_msg_popup("\"" + msg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), gameObject, false, "popupPackageBuy");
			}
			else
			{
				Globals.instance().curGems += 300;			
				Globals.instance().curGold += 10000;	

				DataManager.instance().m_userData.add_item(new ItemUserData(4, "HonPiece", 10, 0));
				DataManager.instance().save_etc();
			}

			PopupShop.instance().refresh_hero_list(0);
		}
		else
		{
			// An unmatched id grants nothing and shows the localized failure message, yet still
			// reaches the Complete return below.
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("purchasing_failed_id"), gameObject, false, "popupGemBuy");
		}

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// Logs the store-specific id rather than definition.id, then shows a localized retry
		// message; nothing is granted or changed.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("purchasing_failed_try_again"), gameObject, false, "popupGemBuy");
	}

	static string kProductNameAppleSubscription = "com.unity3d.subscription.new";
	static string kProductNameGooglePlaySubscription =	"com.unity3d.subscription.original"; 

	/// <summary>
	/// The purchase plug-in's answer for a paid product: the grant ProcessPurchase makes for it.
	/// </summary>
	public void OnIapSuccess(string para)
	{
		// Price is the entry's nPrice cast to int, or 0 when the id has no entry. If nPrice holds
		// a fraction, the cast drops it, so 6.9 becomes 6.
		decimal price = s_productInfo.ContainsKey(para) ? (int)s_productInfo[para].nPrice : 0;
		// Wraps the id, price and the currency code "CNY" into a Product, so the plug-in path goes
		// through the same branches as a store purchase. ProcessPurchase's return value is ignored
		// here.
		ProcessPurchase(new PurchaseEventArgs(new Product(para, price, "CNY")));
	}

	#region IAP_Fail_Alert
	public void OnIapFail(string para)
	{

	}
	#endregion
}
