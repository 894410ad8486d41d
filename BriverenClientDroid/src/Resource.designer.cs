#pragma warning disable 1591

namespace Briveren.Client.Droid {
	/// <summary>
	///  Fake class just for code completition of resources.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public Resource() {
		}
		
		public class Array {
			
			public const int LanguageTextArray = 2131230724;
			
			public const int LanguageValueArray = 2131230725;
			
			public const int MeasurementUnitTextArray = 2131230722;
			
			public const int MeasurementUnitValueArray = 2131230723;
			
			public const int SynchronizationModeTextArray = 2131230720;
			
			public const int SynchronizationModeValueArray = 2131230721;
			
			public const int ThemeTextArray = 2131230726;
			
			public const int ThemeValueArray = 2131230727;
			
			static Array() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array() {
			}
		}
		
		public class Attribute {
			
			public const int chart_axes_color = 2130771971;
			
			public const int chart_background_color = 2130771972;
			
			public const int chart_margins_color = 2130771973;
			
			public const int colorCustom = 2130771968;
			
			public const int dashboard_button_background = 2130771969;
			
			public const int dashboard_button_text = 2130771970;
			
			public const int textStyleBoldTitleOneHalf = 2130771974;
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Boolean {
			
			public const int IsTablet = 2131165184;
			
			static Boolean() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean() {
			}
		}
		
		public class Color {
			
			public const int BriverenDarkBlue = 2131034132;
			
			public const int BriverenTripBlueGray = 2131034133;
			
			public const int HeaderFontColor = 2131034134;
			
			public const int Maroon = 2131034135;
			
			public const int Red = 2131034136;
			
			public const int SuperLightBackgroundColor = 2131034137;
			
			public const int White = 2131034138;
			
			public const int Yellow = 2131034139;
			
			public const int actionBarIcon = 2131034140;
			
			public const int action_bar_fragment_title = 2131034141;
			
			public const int actionbar_icon_color = 2131034142;
			
			public const int actionbar_light_background = 2131034122;
			
			public const int actionbar_light_dark_actionbar_background = 2131034124;
			
			public const int actionbar_light_dark_actionbar_foreground = 2131034125;
			
			public const int actionbar_light_foreground = 2131034123;
			
			public const int black = 2131034117;
			
			public const int blue = 2131034143;
			
			public const int bootstrap_green = 2131034144;
			
			public const int briveren_light_red = 2131034145;
			
			public const int dark_grey = 2131034121;
			
			public const int darkgray = 2131034146;
			
			public const int dashboard_icons_light = 2131034131;
			
			public const int fuel_icon = 2131034129;
			
			public const int general_text = 2131034147;
			
			public const int gray_dark = 2131034148;
			
			public const int green = 2131034126;
			
			public const int grey = 2131034116;
			
			public const int holo_blue = 2131034112;
			
			public const int holo_light_actionbar_menu_icon = 2131034128;
			
			public const int holo_spinner_background = 2131034118;
			
			public const int home_activity_title_background_holo_light = 2131034149;
			
			public const int home_activity_title_background_holo_light_dark_action = 2131034150;
			
			public const int home_activity_title_foreground_holo_light_dark_action = 2131034151;
			
			public const int oldtheme_spinner_background = 2131034119;
			
			public const int purple = 2131034120;
			
			public const int purple_primary_orange_secondary_theme = 2131034152;
			
			public const int red = 2131034127;
			
			public const int service_icon = 2131034130;
			
			public const int silver = 2131034114;
			
			public const int tsipen_slategray = 2131034153;
			
			public const int vezma_red = 2131034154;
			
			public const int white = 2131034113;
			
			public const int white_smoke = 2131034115;
			
			static Color() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public class Dimension {
			
			public const int TabWidgetHeight = 2131099648;
			
			static Dimension() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public class Drawable {
			
			public const int add_expense_icon = 2130837504;
			
			public const int add_fuelup_icon = 2130837505;
			
			public const int buttonbgimage = 2130837538;
			
			public const int buttonnotpremiumbgimage = 2130837539;
			
			public const int dashboard_icon = 2130837506;
			
			public const int good_position_signal_icon = 2130837507;
			
			public const int ic_input_add = 2130837508;
			
			public const int ic_last_trip = 2130837509;
			
			public const int ic_logo = 2130837510;
			
			public const int ic_main = 2130837540;
			
			public const int ic_new_trip = 2130837511;
			
			public const int ic_settings = 2130837512;
			
			public const int ic_start = 2130837513;
			
			public const int ic_start_shortcut = 2130837514;
			
			public const int ic_status = 2130837515;
			
			public const int ic_status_signal_good = 2130837516;
			
			public const int ic_status_signal_low = 2130837517;
			
			public const int ic_status_signal_none = 2130837518;
			
			public const int ic_status_signal_very_low = 2130837519;
			
			public const int ic_stop = 2130837520;
			
			public const int ic_stop_shortcut = 2130837521;
			
			public const int ic_stopwatch = 2130837522;
			
			public const int ic_trip_in_progress = 2130837523;
			
			public const int ic_web_shortcut = 2130837524;
			
			public const int icon = 2130837541;
			
			public const int layout_rounded = 2130837525;
			
			public const int layout_rounded_warning = 2130837526;
			
			public const int low_position_signal_icon = 2130837527;
			
			public const int main_view_pic = 2130837542;
			
			public const int no_position_signal_icon = 2130837528;
			
			public const int place_icon = 2130837529;
			
			public const int private_icon = 2130837530;
			
			public const int public_icon = 2130837531;
			
			public const int sb_full_signal = 2130837543;
			
			public const int sb_medium_signal = 2130837544;
			
			public const int sb_no_signal = 2130837545;
			
			public const int sb_poor_signal = 2130837546;
			
			public const int sb_unknown = 2130837547;
			
			public const int shared_icon = 2130837532;
			
			public const int signal_bars = 2130837548;
			
			public const int signal_strength = 2130837549;
			
			public const int signal_strength_no_signal = 2130837550;
			
			public const int signal_strength_weak = 2130837551;
			
			public const int splash_screen = 2130837533;
			
			public const int start_icon = 2130837534;
			
			public const int stopwatch_icon = 2130837535;
			
			public const int tag_icon = 2130837536;
			
			public const int very_low_position_signal_icon = 2130837537;
			
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			public const int AccountPreferenceCategory = 2131493163;
			
			public const int AddBarButton = 2131493169;
			
			public const int AddExpenseBarButton = 2131493170;
			
			public const int AddExpenseFragment = 2131492864;
			
			public const int AddFuelUpBarButton = 2131493171;
			
			public const int AddFuelUpButton = 2131493145;
			
			public const int AddFuelUpFragment = 2131492874;
			
			public const int AddManualTripFragment = 2131492884;
			
			public const int AddTripEntryBarButton = 2131493177;
			
			public const int AddVehicleServiceBarButton = 2131493172;
			
			public const int AddVehicleServiceFragment = 2131492898;
			
			public const int AddressFromLinearLayout = 2131493020;
			
			public const int AddressFromTextView = 2131493105;
			
			public const int AddressTextView = 2131493008;
			
			public const int AddressToLinearLayout = 2131493143;
			
			public const int AddressToTextView = 2131493112;
			
			public const int AdjustLastTripOdometerCheckBox = 2131493017;
			
			public const int AdjustLastTripOdometerInfoButton = 2131493018;
			
			public const int AdjustLastTripOdometerLayout = 2131493016;
			
			public const int AdressFromView = 2131493186;
			
			public const int AttributeValueGlyph = 2131493187;
			
			public const int AutoStartButton = 2131492924;
			
			public const int AutoStartButtonLabel = 2131492926;
			
			public const int AutoStartIcon = 2131492925;
			
			public const int AverageConsumptionTextView = 2131492968;
			
			public const int AverageSpeedUnitTextView = 2131493123;
			
			public const int AvgSpeedTextView = 2131493122;
			
			public const int BeepButton = 2131493085;
			
			public const int BluetoothDevicesListView = 2131492910;
			
			public const int BluetoothLinearLayout = 2131492908;
			
			public const int BluetoothOffTextView = 2131492912;
			
			public const int BluetoothSettingsButton = 2131492913;
			
			public const int BluetoothTextView = 2131492909;
			
			public const int BonusAndPremiumLinearLayout = 2131492930;
			
			public const int BonusForYouTextView = 2131493065;
			
			public const int BonusForYourFriendTextView = 2131493066;
			
			public const int BonusLimitsTextView = 2131493067;
			
			public const int BriverenFragment = 2131493188;
			
			public const int BuyMonthButton = 2131493070;
			
			public const int BuyYearButton = 2131492992;
			
			public const int CancelButton = 2131492998;
			
			public const int CancelOdometerButton = 2131493032;
			
			public const int CancelPositionButton = 2131493006;
			
			public const int CancelTripSharingBarButton = 2131493181;
			
			public const int CategorySelectorControl = 2131492865;
			
			public const int CategoryTextView = 2131492951;
			
			public const int ChartPlaceholder = 2131492981;
			
			public const int ConsumeButton = 2131492996;
			
			public const int CostEditText = 2131492870;
			
			public const int CostLabelTextView = 2131492944;
			
			public const int CostPerMileageHeaderTextView = 2131492969;
			
			public const int CostPerMileageTextView = 2131492970;
			
			public const int CostPerUnitEditText = 2131492879;
			
			public const int CostPerUnitLabelTextView = 2131492878;
			
			public const int CostTextView = 2131492963;
			
			public const int CurrentOdometerTextView = 2131493139;
			
			public const int CurrentPlanTextView = 2131493051;
			
			public const int CustomAddressEditText = 2131493003;
			
			public const int CustomAddressFromEditText = 2131492947;
			
			public const int CustomAddressToEditText = 2131492948;
			
			public const int DashboardFragment = 2131492917;
			
			public const int DateEditText = 2131492866;
			
			public const int DateTextView = 2131492962;
			
			public const int DeleteBarButton = 2131493168;
			
			public const int DeleteFuelUp = 2131493189;
			
			public const int DeleteVehicleManagerServiceMenu = 2131493190;
			
			public const int DeviceNameCheckedTextView = 2131492915;
			
			public const int DeviceWithoutBluetoothTextView = 2131492914;
			
			public const int DistanceAndSpeedLayout = 2131493132;
			
			public const int DistanceControl = 2131492897;
			
			public const int DistanceLinearLayout = 2131492896;
			
			public const int DistanceTextView = 2131492982;
			
			public const int DistanceUnitTextView = 2131493119;
			
			public const int DummyView = 2131493022;
			
			public const int DuplicateTripBarButton = 2131493179;
			
			public const int DurationTextView = 2131493120;
			
			public const int DurationUnitTextView = 2131493121;
			
			public const int EditBarButton = 2131493167;
			
			public const int EditExpenseFragment = 2131492943;
			
			public const int EditFuelUp = 2131493191;
			
			public const int EditFuelUpFragment = 2131492945;
			
			public const int EditModeLinearLayout = 2131493031;
			
			public const int EditTripBarButton = 2131493178;
			
			public const int EditTripFragment = 2131492946;
			
			public const int EditVehicleManagerServiceMenu = 2131493192;
			
			public const int EnabledCheckedTextView = 2131492907;
			
			public const int EndDateEditText = 2131492892;
			
			public const int EndOdometerTextView = 2131493140;
			
			public const int EndTextView = 2131493110;
			
			public const int EndTimeEditText = 2131492893;
			
			public const int ExitFullscreenButton = 2131493150;
			
			public const int ExpenseCategorySpinner = 2131492949;
			
			public const int ExpenseCountTextView = 2131492959;
			
			public const int ExpenseDetailFragment = 2131492950;
			
			public const int ExpenseSumTextView = 2131492960;
			
			public const int ExpenseTypeSpinner = 2131492964;
			
			public const int ExpensesButton = 2131492927;
			
			public const int ExpensesButtonLabel = 2131492929;
			
			public const int ExpensesContainerLayout = 2131493128;
			
			public const int ExpensesFragmentMenu_ExportCsv = 2131493193;
			
			public const int ExpensesFragment_ExpenseTypeSpinner = 2131493194;
			
			public const int ExpensesFragment_FuelUpListView = 2131493195;
			
			public const int ExpensesFragment_TimePeriodSelectionControl = 2131493196;
			
			public const int ExpensesFragment_TotalAverageConsumptionTextView = 2131493197;
			
			public const int ExpensesIcon = 2131492928;
			
			public const int ExpensesLinearLayout = 2131493127;
			
			public const int ExpensesListView = 2131492966;
			
			public const int ExportCsvBarButton = 2131493173;
			
			public const int ExportGpxBarButton = 2131493182;
			
			public const int ExportKmlBarButton = 2131493183;
			
			public const int FinishedOnTextView = 2131493111;
			
			public const int FirstRowTextView = 2131493154;
			
			public const int Free0 = 2131493053;
			
			public const int Free1 = 2131493055;
			
			public const int Free2 = 2131493057;
			
			public const int Free3 = 2131493059;
			
			public const int Free4 = 2131493061;
			
			public const int Free5 = 2131493063;
			
			public const int FreeGlyph0 = 2131493198;
			
			public const int FreeGlyph1 = 2131493199;
			
			public const int FreeGlyph2 = 2131493200;
			
			public const int FreeGlyph3 = 2131493201;
			
			public const int FreeGlyph4 = 2131493202;
			
			public const int FreeGlyph5 = 2131493203;
			
			public const int FuelUpCountTextView = 2131492975;
			
			public const int FuelUpDateEditText = 2131492875;
			
			public const int FuelUpDetailFragment = 2131492967;
			
			public const int FuelUpTimeEditText = 2131492876;
			
			public const int FullTankCheckedTextView = 2131492882;
			
			public const int FullTankTextView = 2131492973;
			
			public const int FullscreenButton = 2131493149;
			
			public const int GenericPurchaseControl = 2131492994;
			
			public const int GeocodedPositionLayout = 2131493007;
			
			public const int GetPositionButton = 2131493004;
			
			public const int GoogleInAppLayout = 2131492987;
			
			public const int GpsOptionControl = 2131493019;
			
			public const int GpsTrackingLayout = 2131493131;
			
			public const int GpsTrackingOptionControl = 2131493204;
			
			public const int GpsTrackingOptionSpinner = 2131493001;
			
			public const int GroupedListContentLinearLayout = 2131493089;
			
			public const int IapDescriptionMonth = 2131493071;
			
			public const int IapDescriptionYear = 2131492993;
			
			public const int IapTitleMonth = 2131492989;
			
			public const int IapTitleYear = 2131492991;
			
			public const int IconTextView = 2131492961;
			
			public const int InAppItemMonthLayout = 2131493069;
			
			public const int InAppItemYearLayout = 2131492990;
			
			public const int InAppLayout = 2131492988;
			
			public const int InfoButton = 2131492934;
			
			public const int InfoIcon = 2131492935;
			
			public const int InfoLabel = 2131492936;
			
			public const int InfoWebView = 2131493002;
			
			public const int InventoryButton = 2131493000;
			
			public const int LeftTextView = 2131492901;
			
			public const int LoadMoreButton = 2131493090;
			
			public const int LoadingLayout = 2131493072;
			
			public const int LoadingText = 2131493073;
			
			public const int LocationFromControl = 2131492890;
			
			public const int LocationToControl = 2131492894;
			
			public const int ManageSubscriptionButton = 2131492984;
			
			public const int MapContainer = 2131493205;
			
			public const int MapFragmentFrame = 2131493013;
			
			public const int MapFrame = 2131493148;
			
			public const int MaxSpeedTextView = 2131493124;
			
			public const int MaximumSpeedUnitTextView = 2131493125;
			
			public const int MessageTextView = 2131493014;
			
			public const int MissedPreviousFuelUpCheckedTextView = 2131492883;
			
			public const int MissedPreviousTextView = 2131492974;
			
			public const int MyAccount = 2131493206;
			
			public const int NewConsumption = 2131493207;
			
			public const int NewExpense = 2131493208;
			
			public const int NewItem = 2131493209;
			
			public const int NewTripButton = 2131492918;
			
			public const int NewTripButtonLabel = 2131492920;
			
			public const int NewTripFragment = 2131493015;
			
			public const int NewTripIcon = 2131492919;
			
			public const int NewVehicleService = 2131493210;
			
			public const int NoBluetoothDevicesTextView = 2131492911;
			
			public const int NoGpsDataTextView = 2131493147;
			
			public const int NoTagsTextView = 2131493077;
			
			public const int NonGpsDistanceControl = 2131493136;
			
			public const int NonGpsDistanceLinearLayout = 2131493135;
			
			public const int NoteEditText = 2131492872;
			
			public const int NoteLayout = 2131492957;
			
			public const int NoteTextView = 2131492958;
			
			public const int OdometerControl = 2131493141;
			
			public const int OdometerEditCancelButton = 2131493211;
			
			public const int OdometerEditOkButton = 2131493212;
			
			public const int OdometerEndControl = 2131492895;
			
			public const int OdometerFromLinearLayout = 2131493107;
			
			public const int OdometerFromTextView = 2131493108;
			
			public const int OdometerFromUnitTextView = 2131493109;
			
			public const int OdometerMinusButton = 2131493213;
			
			public const int OdometerPlusButton = 2131493214;
			
			public const int OdometerStartControl = 2131492891;
			
			public const int OdometerStartLabelTextView = 2131493138;
			
			public const int OdometerStartLayout = 2131493137;
			
			public const int OdometerTextView = 2131492903;
			
			public const int OdometerToLinearLayout = 2131493116;
			
			public const int OdometerToTextView = 2131493117;
			
			public const int OdometerToUnitTextView = 2131493118;
			
			public const int OdometerValueEditText = 2131493033;
			
			public const int OdometerView1 = 2131493215;
			
			public const int OkOdometerButton = 2131493034;
			
			public const int PlaceAuxTextView = 2131493010;
			
			public const int PlaceControl = 2131493011;
			
			public const int PlaceFromIconTextView = 2131493106;
			
			public const int PlaceFromLinearLayout = 2131493049;
			
			public const int PlaceFromTextView = 2131493050;
			
			public const int PlacePositionLayout = 2131493009;
			
			public const int PlaceToIconTextView = 2131493114;
			
			public const int PlaceToLinearLayout = 2131493113;
			
			public const int PlaceToTextView = 2131493115;
			
			public const int PlansFragment = 2131492986;
			
			public const int PositionLayout = 2131493005;
			
			public const int PowerConnectedButton = 2131493083;
			
			public const int PowerDisconnectedButton = 2131493084;
			
			public const int Premium0 = 2131493052;
			
			public const int Premium1 = 2131493054;
			
			public const int Premium2 = 2131493056;
			
			public const int Premium3 = 2131493058;
			
			public const int Premium4 = 2131493060;
			
			public const int Premium5 = 2131493062;
			
			public const int PremiumButton = 2131492937;
			
			public const int PremiumGlyph0 = 2131493216;
			
			public const int PremiumGlyph1 = 2131493217;
			
			public const int PremiumGlyph2 = 2131493218;
			
			public const int PremiumGlyph3 = 2131493219;
			
			public const int PremiumGlyph4 = 2131493220;
			
			public const int PremiumGlyph5 = 2131493221;
			
			public const int PremiumIcon = 2131492938;
			
			public const int PremiumLabel = 2131492939;
			
			public const int PricePerUnitTextView = 2131492972;
			
			public const int PricingButton = 2131492985;
			
			public const int PrimaryFrameLayout = 2131493023;
			
			public const int PrivacyIconTextView = 2131493129;
			
			public const int PurchaseButton = 2131492995;
			
			public const int PurposeSpinner = 2131493152;
			
			public const int ReferFriendFragment = 2131493064;
			
			public const int ReferFriend_BonusForYouTextView = 2131493222;
			
			public const int ReferFriendsend_YourReferralLinkButton = 2131493223;
			
			public const int RetryButton = 2131493025;
			
			public const int RightTextView = 2131492904;
			
			public const int SaveBarButton = 2131493164;
			
			public const int SaveButton = 2131492873;
			
			public const int SecondRowTextView = 2131493155;
			
			public const int SecondaryFrameLayout = 2131493024;
			
			public const int SendReferralLinkButton = 2131493068;
			
			public const int SeparatorView = 2131492905;
			
			public const int ServicesTextView = 2131493161;
			
			public const int Settings = 2131493224;
			
			public const int SettingsAbButton = 2131493176;
			
			public const int SettingsBarButton = 2131493166;
			
			public const int SettingsButton = 2131492931;
			
			public const int SettingsButtonLabel = 2131492933;
			
			public const int SettingsIcon = 2131492932;
			
			public const int SettingsLabel = 2131492942;
			
			public const int ShareTripBarButton = 2131493180;
			
			public const int ShowMoreStatsButton = 2131492980;
			
			public const int SignInAsGuestButton = 2131493026;
			
			public const int SignalStrengthImageView = 2131493130;
			
			public const int SkuButton = 2131492997;
			
			public const int SpeedTextView = 2131493133;
			
			public const int SpeedUnitTextView = 2131493134;
			
			public const int SpentOnTextView = 2131492952;
			
			public const int StartAbButton = 2131493175;
			
			public const int StartBarButton = 2131493174;
			
			public const int StartDateEditText = 2131492888;
			
			public const int StartParametersSpinner = 2131492916;
			
			public const int StartTimeEditText = 2131492889;
			
			public const int StartTrackingButton = 2131493021;
			
			public const int StartedOnTextView = 2131493104;
			
			public const int StopBarButton = 2131493185;
			
			public const int StopTrackingButton = 2131493144;
			
			public const int SupportButton = 2131492940;
			
			public const int SupportIcon = 2131492941;
			
			public const int SyncManually = 2131493225;
			
			public const int SyncNowBarButton = 2131493165;
			
			public const int TagsControl = 2131492871;
			
			public const int TagsLayout = 2131492956;
			
			public const int TagsSelectorDialogContentControl = 2131493080;
			
			public const int TagsSelectorUserControlLayout = 2131493079;
			
			public const int TagsTextView = 2131493126;
			
			public const int TagsUserControl = 2131493142;
			
			public const int TextView_item_addition = 2131493226;
			
			public const int TextView_item_name = 2131493227;
			
			public const int TimeEditText = 2131492867;
			
			public const int TimePeriodSelectionControl = 2131492965;
			
			public const int TimePeriodSpinner = 2131493086;
			
			public const int TimeTextView = 2131492902;
			
			public const int TotalAmountTextView = 2131492976;
			
			public const int TotalAverageConsumptionTextView = 2131492978;
			
			public const int TotalAverageConsumptionUnitTextView = 2131492979;
			
			public const int TotalCostEditText = 2131492877;
			
			public const int TotalCostLabelTextView = 2131492869;
			
			public const int TotalCostMoneyEditText = 2131493228;
			
			public const int TotalCostTextView = 2131492953;
			
			public const int TotalPaidTextView = 2131492977;
			
			public const int TourWebView = 2131493087;
			
			public const int TrackPurposeSpinner = 2131493229;
			
			public const int TripAttributesTextView = 2131493101;
			
			public const int TripBookBarButton = 2131493184;
			
			public const int TripBookButton = 2131492921;
			
			public const int TripBookButtonLabel = 2131492923;
			
			public const int TripBookFragment = 2131493088;
			
			public const int TripBookHeadeTextView = 2131493092;
			
			public const int TripBookHeader = 2131493091;
			
			public const int TripBookIcon = 2131492922;
			
			public const int TripBookItemDistanceTextView = 2131493099;
			
			public const int TripBookItemDurationTextView = 2131493093;
			
			public const int TripBookItemInProgressIcon = 2131493097;
			
			public const int TripBookItemNameTextView = 2131493094;
			
			public const int TripBookItemPrivacyIcon = 2131493096;
			
			public const int TripBookItemSeparator = 2131493100;
			
			public const int TripBookItemSharedIcon = 2131493095;
			
			public const int TripBookItemStartedOnTimeTextView = 2131493098;
			
			public const int TripMapFragmentMainLayout = 2131493146;
			
			public const int TripNameEditText = 2131492886;
			
			public const int TripNameTextView = 2131492885;
			
			public const int TripPurposeSelectorControl = 2131492887;
			
			public const int TripPurposeSpinner = 2131493151;
			
			public const int TripVisibilitySpinner = 2131493230;
			
			public const int TwoLineSpinnerItem = 2131493153;
			
			public const int UnavailableButton = 2131492999;
			
			public const int VehicleLayout = 2131492954;
			
			public const int VehicleNameTextView = 2131493103;
			
			public const int VehicleOdometerEditor = 2131493231;
			
			public const int VehicleOdometerLinearLayout = 2131493102;
			
			public const int VehicleSelectorControl = 2131492868;
			
			public const int VehicleSelectorSimpleControl = 2131492983;
			
			public const int VehicleServiceDetailFragment = 2131493159;
			
			public const int VehicleServiceEditFragment = 2131493160;
			
			public const int VehicleServicesControl = 2131492899;
			
			public const int VehicleServicesDialogContentControl = 2131493162;
			
			public const int VehicleSpinner = 2131493158;
			
			public const int VehicleTextView = 2131492955;
			
			public const int ViewModeLinearLayout = 2131493027;
			
			public const int VolumeEditText = 2131492881;
			
			public const int VolumeLabelTextView = 2131492880;
			
			public const int VolumeTextView = 2131492971;
			
			public const int action_delete = 2131493232;
			
			public const int action_edit = 2131493233;
			
			public const int action_fuelUps_exportAsCsv = 2131493234;
			
			public const int action_save = 2131493235;
			
			public const int action_save_reset_options_menu_item_save = 2131493236;
			
			public const int action_start_stop = 2131493237;
			
			public const int addServiceFragmentDateEditText = 2131493238;
			
			public const int addServiceFragmentNoteEditText = 2131493239;
			
			public const int addServiceFragmentTagsControl = 2131493240;
			
			public const int addServiceFragmentTimeEditText = 2131493241;
			
			public const int addServiceFragmentTotalCost = 2131493242;
			
			public const int addServiceFragmentTotalCostLabel = 2131493243;
			
			public const int addServiceFragmentVehicleSelectorControl = 2131493244;
			
			public const int addServiceFragmentVehicleServicesControl = 2131493245;
			
			public const int addServiceFragmentsaveButton = 2131493246;
			
			public const int addressFromTextView = 2131493247;
			
			public const int addressTextView = 2131493248;
			
			public const int addressToTextView = 2131493249;
			
			public const int autoStartButton = 2131493250;
			
			public const int autoStartCheckBoxTextView = 2131493251;
			
			public const int averageConsumptionTextView = 2131493252;
			
			public const int averageSpeedUnitTextView = 2131493253;
			
			public const int avgSpeedTextView = 2131493254;
			
			public const int bluetoothDevicesListView = 2131493255;
			
			public const int bluetoothOffTextView = 2131493256;
			
			public const int bluetoothSettingsButton = 2131493257;
			
			public const int bluetoothdevice_deviceNameCheckedTextView = 2131493258;
			
			public const int bluetoothdevice_devicestartparameters_spinner = 2131493259;
			
			public const int btnAddFuelUp = 2131493260;
			
			public const int btnApply = 2131493261;
			
			public const int btnCancel = 2131493262;
			
			public const int btnEditTags = 2131493263;
			
			public const int btnOdometerDialogMinus = 2131493037;
			
			public const int btnOdometerDialogPlus = 2131493035;
			
			public const int btnOdometerEditApply = 2131493038;
			
			public const int btnOdometerEditCancel = 2131493039;
			
			public const int btnOdometerMinus = 2131493028;
			
			public const int btnOdometerPlus = 2131493030;
			
			public const int btnStopRecording = 2131493264;
			
			public const int btnTagsEdit = 2131493078;
			
			public const int btnTagsSelectionApply = 2131493081;
			
			public const int btnTagsSelectionCancel = 2131493082;
			
			public const int buttonBuyItemGetDetails = 2131493265;
			
			public const int buttonBuyItemUnavailable = 2131493266;
			
			public const int buttonGetCurrentPurchases = 2131493267;
			
			public const int buyMonthButton = 2131493268;
			
			public const int buySubscription1MonthButton = 2131493269;
			
			public const int buySubscription1YearButton = 2131493270;
			
			public const int buyYearButton = 2131493271;
			
			public const int cancelPositionButton = 2131493272;
			
			public const int cancelTripSharingBarButton = 2131493273;
			
			public const int categorySelectorControl = 2131493274;
			
			public const int categorySpinner = 2131493275;
			
			public const int categoryTextView = 2131493276;
			
			public const int cbuttonBuyItemCancel = 2131493277;
			
			public const int cbuttonConsumePurchase = 2131493278;
			
			public const int chartPlaceholder = 2131493279;
			
			public const int costLabelTextView = 2131493280;
			
			public const int costPerMileageHeaderTextView = 2131493281;
			
			public const int costPerMileageTextView = 2131493282;
			
			public const int costPerUnitEditText = 2131493283;
			
			public const int costPerUnitLabelTextView = 2131493284;
			
			public const int costPerUnitTextView = 2131493285;
			
			public const int currentPlanTextView = 2131493286;
			
			public const int customAddressEditText = 2131493287;
			
			public const int dateEditText = 2131493288;
			
			public const int dateTitleView = 2131493289;
			
			public const int deleteTripInProgressBarButton = 2131493290;
			
			public const int deviceWithoutBluetoothTextView = 2131493291;
			
			public const int distanceControl = 2131493292;
			
			public const int distanceLinearLayout = 2131493293;
			
			public const int distanceTextView = 2131493294;
			
			public const int distanceUnitTextView = 2131493295;
			
			public const int durationTextView = 2131493296;
			
			public const int durationUnitTextView = 2131493297;
			
			public const int editTrip_menu_save = 2131493298;
			
			public const int editTrip_menu_settings = 2131493299;
			
			public const int editTrip_menu_sync = 2131493300;
			
			public const int endDateEditText = 2131493301;
			
			public const int endTimeEditText = 2131493302;
			
			public const int endedOnTextView = 2131493303;
			
			public const int exitFullscreenButton = 2131493304;
			
			public const int expenseDateTime = 2131493305;
			
			public const int expenseIcon = 2131493306;
			
			public const int expenseOdometer = 2131493307;
			
			public const int expenseTotal = 2131493308;
			
			public const int expenseTypeName = 2131493309;
			
			public const int expense_records = 2131493310;
			
			public const int expense_row_consumption = 2131493311;
			
			public const int expense_row_date = 2131493312;
			
			public const int expense_row_distance = 2131493313;
			
			public const int expense_row_odometer = 2131493314;
			
			public const int expense_row_total_cost = 2131493315;
			
			public const int expense_row_vehicle = 2131493316;
			
			public const int expense_row_volume = 2131493317;
			
			public const int expensesButton = 2131493318;
			
			public const int expensesContainerLayout = 2131493319;
			
			public const int expensesLinearLayout = 2131493320;
			
			public const int expenses_fragment_container = 2131493321;
			
			public const int expenses_list = 2131493322;
			
			public const int expenses_money = 2131493323;
			
			public const int export_csv = 2131493324;
			
			public const int filter_period = 2131493325;
			
			public const int finishedOnTextView = 2131493326;
			
			public const int flowLayoutVehicleServices = 2131493327;
			
			public const int fragmentContainer = 2131492906;
			
			public const int fragmentContainerLeft = 2131493328;
			
			public const int fragmentContainerRight_new = 2131493329;
			
			public const int fuelUpCountTextView = 2131493330;
			
			public const int fuelUpDateEditText = 2131493331;
			
			public const int fuelUpListView = 2131493332;
			
			public const int fuelUpTimeEditText = 2131493333;
			
			public const int fuelup_detail_fragment = 2131493334;
			
			public const int fullTankCheckedTextView = 2131493335;
			
			public const int fullTankTextView = 2131493336;
			
			public const int fullscreenButton = 2131493337;
			
			public const int genericPurchaseControl = 2131493338;
			
			public const int geocodedPositionLayout = 2131493339;
			
			public const int getPositionButton = 2131493340;
			
			public const int global_iconlist_textview_icon = 2131493341;
			
			public const int googleInAppLayout = 2131493342;
			
			public const int gpsTrackingOptionSpinner = 2131493343;
			
			public const int iapDescriptionMonth = 2131493344;
			
			public const int iapDescriptionYear = 2131493345;
			
			public const int iapTitleMonth = 2131493346;
			
			public const int iapTitleYear = 2131493347;
			
			public const int icon_image = 2131493348;
			
			public const int imgSignalStrength = 2131493349;
			
			public const int inAppItemMonthLayout = 2131493350;
			
			public const int inAppItemYearLayout = 2131493351;
			
			public const int inAppLayout = 2131493352;
			
			public const int infoButton = 2131493353;
			
			public const int isOnGoingImageView = 2131493354;
			
			public const int layAvailableAttributesItems = 2131493355;
			
			public const int layFlowLayoutTags = 2131493356;
			
			public const int layoutAddressTo = 2131493357;
			
			public const int layoutNonGpsDistance = 2131493358;
			
			public const int layoutOdometerStart = 2131493359;
			
			public const int layoutTagsAndButton = 2131493075;
			
			public const int layoutTagsView = 2131493076;
			
			public const int lblOdometerStart = 2131493360;
			
			public const int lblTagValueName = 2131493074;
			
			public const int lineItemLayout = 2131492900;
			
			public const int loadMoreButton = 2131493361;
			
			public const int loadingLayout = 2131493362;
			
			public const int loadingText = 2131493363;
			
			public const int locationFromControl = 2131493364;
			
			public const int locationToControl = 2131493365;
			
			public const int locationUserControlTo = 2131493366;
			
			public const int manageSubscriptionButton = 2131493367;
			
			public const int mapContainer = 2131493368;
			
			public const int maxSpeedTextView = 2131493369;
			
			public const int maximumSpeedUnitTextView = 2131493370;
			
			public const int menu_about = 2131493371;
			
			public const int menu_item_stop = 2131493372;
			
			public const int menu_settings = 2131493373;
			
			public const int menu_sync = 2131493374;
			
			public const int menu_trip_add = 2131493375;
			
			public const int menu_trip_book_export = 2131493376;
			
			public const int messageTextView = 2131493377;
			
			public const int missedPreviousFuelUpCheckedTextView = 2131493378;
			
			public const int missedPreviousTextView = 2131493379;
			
			public const int newTripButton = 2131493380;
			
			public const int new_trip_fragment = 2131493381;
			
			public const int newtrip_menu_settings = 2131493382;
			
			public const int newtrip_menu_starttrip = 2131493383;
			
			public const int noBluetoothDevicesTextView = 2131493384;
			
			public const int noGpsDataTextView = 2131493385;
			
			public const int nonGpsDistanceControl = 2131493386;
			
			public const int noteEditText = 2131493387;
			
			public const int noteLayout = 2131493388;
			
			public const int noteTextView = 2131493389;
			
			public const int odometerControl = 2131493390;
			
			public const int odometerDigit1 = 2131493047;
			
			public const int odometerDigit10 = 2131493046;
			
			public const int odometerDigit100 = 2131493045;
			
			public const int odometerDigit100k = 2131493042;
			
			public const int odometerDigit10k = 2131493043;
			
			public const int odometerDigit1M = 2131493041;
			
			public const int odometerDigit1k = 2131493044;
			
			public const int odometerDigitDot1 = 2131493048;
			
			public const int odometerEndControl = 2131493391;
			
			public const int odometerFromLinearLayout = 2131493392;
			
			public const int odometerFromTextView = 2131493393;
			
			public const int odometerFromUnitTextView = 2131493394;
			
			public const int odometerStartControl = 2131493395;
			
			public const int odometerTextView = 2131493396;
			
			public const int odometerToLinearLayout = 2131493397;
			
			public const int odometerToTextView = 2131493398;
			
			public const int odometerToUnitTextView = 2131493399;
			
			public const int odometerUserControl = 2131493400;
			
			public const int odometerView1 = 2131493029;
			
			public const int offline_auth_button_retry = 2131493401;
			
			public const int offline_auth_button_view_trips = 2131493402;
			
			public const int placeControl = 2131493403;
			
			public const int placeFromIconTextView = 2131493404;
			
			public const int placeFromLinearLayout = 2131493405;
			
			public const int placeFromTextView = 2131493406;
			
			public const int placePositionLayout = 2131493407;
			
			public const int placeToIconTextView = 2131493408;
			
			public const int placeToLinearLayout = 2131493409;
			
			public const int placeToTextView = 2131493410;
			
			public const int plansFragment = 2131493411;
			
			public const int plans_fragment = 2131493412;
			
			public const int positionLayout = 2131493413;
			
			public const int poweroffButton = 2131493414;
			
			public const int poweronButton = 2131493415;
			
			public const int premiumButton = 2131493416;
			
			public const int pricePerUnitTextView = 2131493417;
			
			public const int pricingButton = 2131493418;
			
			public const int purposeAndTimeTextView = 2131493419;
			
			public const int purposeSelectorControl = 2131493420;
			
			public const int relLayoutDistanceAndSpeed = 2131493421;
			
			public const int save = 2131493422;
			
			public const int saveButton = 2131493423;
			
			public const int saveMenuItem = 2131493424;
			
			public const int save_button_menu_item = 2131493425;
			
			public const int separator1 = 2131493426;
			
			public const int settingsActivityBluetoothLinearLayout = 2131493427;
			
			public const int settingsButton = 2131493428;
			
			public const int settingsMenuButton = 2131493429;
			
			public const int shareTripBarButton = 2131493430;
			
			public const int sharedIconView = 2131493431;
			
			public const int showMoreStatsButton = 2131493432;
			
			public const int soundButton = 2131493433;
			
			public const int spentOnTextView = 2131493434;
			
			public const int spinnerTimePeriod = 2131493435;
			
			public const int spinnerVehicleSelect = 2131493156;
			
			public const int spinnerVehicleSelector_Vehicles = 2131493436;
			
			public const int startDateEditText = 2131493437;
			
			public const int startTimeEditText = 2131493438;
			
			public const int startedOnTextView = 2131493439;
			
			public const int stopTrackingActionItem = 2131493440;
			
			public const int syncNowBarButton = 2131493441;
			
			public const int tableLayout1 = 2131493442;
			
			public const int tableLayoutOdometerView = 2131493040;
			
			public const int tagsControl = 2131493443;
			
			public const int tagsControl1 = 2131493444;
			
			public const int tagsControlSave = 2131493445;
			
			public const int tagsLayout = 2131493446;
			
			public const int tagsTextView = 2131493447;
			
			public const int tagsUserControl = 2131493448;
			
			public const int textViewVehicleNoServices = 2131493449;
			
			public const int timeEditText = 2131493450;
			
			public const int timePeriodSelectionControl = 2131493451;
			
			public const int totalAmountTextView = 2131493452;
			
			public const int totalAverageConsumptionTextView = 2131493453;
			
			public const int totalAverageConsumptionUnitTextView = 2131493454;
			
			public const int totalCostEditText = 2131493455;
			
			public const int totalCostLabelTextView = 2131493456;
			
			public const int totalCostTextView = 2131493457;
			
			public const int totalPaidTextView = 2131493458;
			
			public const int tripBookButton = 2131493459;
			
			public const int tripCustomAddressFromEditText = 2131493460;
			
			public const int tripCustomAddressToEditText = 2131493461;
			
			public const int tripDistance = 2131493462;
			
			public const int tripFromControl = 2131493463;
			
			public const int tripInProgressFragmentHolder = 2131493464;
			
			public const int tripDetailFragmentHolder = 2131493506;
			
			public const int tripInProgressStopTripMenuItem = 2131493465;
			
			public const int tripNameDetails = 2131493466;
			
			public const int tripNameEditText = 2131493467;
			
			public const int tripNameTextView = 2131493468;
			
			public const int tripOdometerEnd = 2131493469;
			
			public const int tripOdometerStart = 2131493470;
			
			public const int tripPurposeSelectorControl = 2131493471;
			
			public const int tripToControl = 2131493472;
			
			public const int tripsLayout = 2131493473;
			
			public const int txtDistance = 2131493474;
			
			public const int txtDuration = 2131493475;
			
			public const int txtName = 2131493476;
			
			public const int txtNoneSelected = 2131493477;
			
			public const int txtOdometer = 2131493478;
			
			public const int txtOdometerEditor = 2131493036;
			
			public const int txtOdometerEnd = 2131493479;
			
			public const int txtPrivacyIcon = 2131493480;
			
			public const int txtSpeed = 2131493481;
			
			public const int txtSpeedUnit = 2131493482;
			
			public const int txtSpeedUnit2 = 2131493483;
			
			public const int txtVehicle = 2131493484;
			
			public const int vehicleLayout = 2131493485;
			
			public const int vehicleOdometerEditorUserControl1 = 2131493157;
			
			public const int vehicleOdometerLinearLayout = 2131493486;
			
			public const int vehicleSelectorControl = 2131493487;
			
			public const int vehicleSelectorSimpleControl = 2131493488;
			
			public const int vehicleServiceDetailFragment = 2131493489;
			
			public const int vehicleServiceEditFragment = 2131493490;
			
			public const int vehicleServicesControl = 2131493491;
			
			public const int vehicleServicesControl_buttonEdit = 2131493492;
			
			public const int vehicleServicesDialogButtonCancel = 2131493493;
			
			public const int vehicleServicesDialogButtonOK = 2131493494;
			
			public const int vehicleServicesDialogContentControl = 2131493495;
			
			public const int vehicleTextView = 2131493496;
			
			public const int vehicle_selector_control = 2131493497;
			
			public const int vehicle_services_row_text = 2131493498;
			
			public const int vehicleserviceschoiceitem_layoutvehicleservices_linearlayout = 2131493499;
			
			public const int vehicleservicesviewitem_textview_servicetagname = 2131493500;
			
			public const int volumeEditText = 2131493501;
			
			public const int volumeLabelTextView = 2131493502;
			
			public const int volumeTextView = 2131493503;
			
			public const int webView = 2131493504;
			
			public const int webview = 2131493012;
			
			public const int wvAuthentication = 2131493505;
			
			static Id() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Layout {
			
			public const int AddExpenseActivity = 2130903040;
			
			public const int AddExpenseFragment = 2130903041;
			
			public const int AddFuelUpActivity = 2130903042;
			
			public const int AddFuelUpFragment = 2130903043;
			
			public const int AddFuelUpPhone = 2130903126;
			
			public const int AddManualTripActivity = 2130903044;
			
			public const int AddManualTripFragment = 2130903045;
			
			public const int AddVehicleServiceActivity = 2130903046;
			
			public const int AddVehicleServiceFragment = 2130903047;
			
			public const int AlignTextRightAndLeftLayout = 2130903048;
			
			public const int AuthenticationView = 2130903127;
			
			public const int AutoStartActivity = 2130903049;
			
			public const int AutoStartFragment = 2130903050;
			
			public const int AutoStartPowerFragment = 2130903051;
			
			public const int BluetoothListItem = 2130903052;
			
			public const int Dashboard = 2130903128;
			
			public const int DashboardActivity = 2130903053;
			
			public const int DashboardFragment = 2130903054;
			
			public const int DashboardView = 2130903129;
			
			public const int EditExpenseActivity = 2130903055;
			
			public const int EditExpenseFragment = 2130903056;
			
			public const int EditFuelUpActivity = 2130903057;
			
			public const int EditFuelUpFragment = 2130903058;
			
			public const int EditTrip = 2130903130;
			
			public const int EditTripActivity = 2130903059;
			
			public const int EditTripFragment = 2130903060;
			
			public const int ExpenseCategorySelectorControl = 2130903061;
			
			public const int ExpenseDetailActivity = 2130903062;
			
			public const int ExpenseDetailFragment = 2130903063;
			
			public const int ExpenseListHeader = 2130903064;
			
			public const int ExpenseListItem = 2130903065;
			
			public const int ExpenseListRow = 2130903131;
			
			public const int ExpensesActivity = 2130903066;
			
			public const int ExpensesFragment = 2130903067;
			
			public const int ExpensesListItem = 2130903132;
			
			public const int FuelUpDetailActivity = 2130903068;
			
			public const int FuelUpDetailFragment = 2130903069;
			
			public const int FuelUpListHeader = 2130903070;
			
			public const int FuelUpListItem = 2130903071;
			
			public const int FuelUpListRow = 2130903133;
			
			public const int FuelUps = 2130903134;
			
			public const int FuelUpsFragment = 2130903072;
			
			public const int FuelUpsOverview = 2130903135;
			
			public const int GenericPurchaseControl = 2130903073;
			
			public const int GoogleInAppPurchaseActivity = 2130903074;
			
			public const int GpsOptionControl = 2130903075;
			
			public const int Info = 2130903136;
			
			public const int InfoActivity = 2130903076;
			
			public const int LocationControl = 2130903077;
			
			public const int LocationVisibilityUserControl = 2130903137;
			
			public const int LoginActivity = 2130903078;
			
			public const int MapActivity = 2130903079;
			
			public const int MessageFragment = 2130903080;
			
			public const int NewTrip = 2130903138;
			
			public const int NewTripActivity = 2130903081;
			
			public const int NewTripFragment = 2130903082;
			
			public const int NewTripTabletActivity = 2130903083;
			
			public const int NewTripView = 2130903139;
			
			public const int NoInternetConnectionScreen = 2130903084;
			
			public const int OdometerControl = 2130903085;
			
			public const int OdometerDigitsControl = 2130903140;
			
			public const int OdometerEditDialogLayout = 2130903086;
			
			public const int OdometerUserControl = 2130903141;
			
			public const int OdomoterDigitsControl = 2130903087;
			
			public const int OfflineAuthView = 2130903142;
			
			public const int PlaceControl = 2130903088;
			
			public const int PlansActivity = 2130903089;
			
			public const int PlansFragment = 2130903090;
			
			public const int ReferFriend = 2130903143;
			
			public const int ReferFriendActivity = 2130903091;
			
			public const int ReferFriendFragment = 2130903092;
			
			public const int SamsungInAppPurchase = 2130903144;
			
			public const int SamsungInAppPurchaseActivity = 2130903093;
			
			public const int TagControl = 2130903094;
			
			public const int TagsControl = 2130903095;
			
			public const int TagsSelectorDialog = 2130903145;
			
			public const int TagsSelectorDialogContent = 2130903146;
			
			public const int TagsSelectorDialogContentControl = 2130903096;
			
			public const int TagsSelectorDialogControl = 2130903097;
			
			public const int Test = 2130903147;
			
			public const int TestActivity = 2130903098;
			
			public const int TimePeriodSelectionControl = 2130903099;
			
			public const int TourActivity = 2130903100;
			
			public const int TripBook = 2130903148;
			
			public const int TripBookActivity = 2130903101;
			
			public const int TripBookFragment = 2130903102;
			
			public const int TripBookGroupHeaderView = 2130903103;
			
			public const int TripBookTripView = 2130903104;
			
			public const int TripDetailActivity = 2130903105;
			
			public const int TripDetailFragment = 2130903106;
			
			public const int TripInProgress = 2130903149;
			
			public const int TripInProgressActivity = 2130903107;
			
			public const int TripInProgressFragment = 2130903108;
			
			public const int TripMapFragment = 2130903109;
			
			public const int TripPurposeSelectorControl = 2130903110;
			
			public const int TripPurposeSelectorUserControl = 2130903150;
			
			public const int TripPurposeUserControl = 2130903111;
			
			public const int TwoRowSpinnerDropDownItem = 2130903112;
			
			public const int TwoRowSpinnerDropdownItem = 2130903151;
			
			public const int VehicleSelectionUserControl = 2130903152;
			
			public const int VehicleSelectorControl = 2130903113;
			
			public const int VehicleSelectorSimpleControl = 2130903114;
			
			public const int VehicleServiceDetailActivity = 2130903115;
			
			public const int VehicleServiceDetailFragment = 2130903116;
			
			public const int VehicleServiceEdit = 2130903153;
			
			public const int VehicleServiceEditActivity = 2130903117;
			
			public const int VehicleServiceEditFragment = 2130903118;
			
			public const int VehicleServiceListHeader = 2130903119;
			
			public const int VehicleServiceListItem = 2130903120;
			
			public const int VehicleServiceListRow = 2130903154;
			
			public const int VehicleServicesControl = 2130903121;
			
			public const int VehicleServicesDialogContentControl = 2130903122;
			
			public const int VehicleServicesDialogControl = 2130903123;
			
			public const int VehicleServicesFragment = 2130903124;
			
			public const int VehicleServicesViewControl = 2130903125;
			
			public const int bluetoothdevice = 2130903155;
			
			public const int editexpense_fragment = 2130903156;
			
			public const int editfuelup_fragment = 2130903157;
			
			public const int expenseRow = 2130903158;
			
			public const int expensesListHeaderView = 2130903159;
			
			public const int expenses_activity = 2130903160;
			
			public const int fragment_tripbook = 2130903161;
			
			public const int fuelup_detail_activity = 2130903162;
			
			public const int google_iap_activity = 2130903163;
			
			public const int row_dateheader = 2130903164;
			
			public const int row_triphistory = 2130903165;
			
			public const int tripDetail = 2130903166;
			
			public const int tripInProgress = 2130903167;
			
			public const int vehicleServiceFragment = 2130903168;
			
			public const int vehicleServicesControl = 2130903169;
			
			public const int vehicleServicesDialog = 2130903170;
			
			public const int vehicleselector_simple_view = 2130903171;
			
			public const int vehicleserviceschoiceitem = 2130903172;
			
			public const int vehicleservicesviewitem = 2130903173;
			
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Menu {
			
			public const int AddExpenseFragmentMenu = 2131427328;
			
			public const int AddManualTripMenu = 2131427329;
			
			public const int EditFuelUpFragmentMenu = 2131427330;
			
			public const int EditTripMenu = 2131427331;
			
			public const int ExpenseDetailActivityMenu = 2131427332;
			
			public const int ExpenseEntry = 2131427347;
			
			public const int ExpensesActivityMenu = 2131427333;
			
			public const int ExpensesFragment = 2131427348;
			
			public const int ExpensesFragmentMenu = 2131427334;
			
			public const int FuelUpDetailActivityMenu = 2131427335;
			
			public const int FuelUpsFragmentMenu = 2131427336;
			
			public const int FuelUpsMenu = 2131427349;
			
			public const int MainMenu = 2131427337;
			
			public const int MenuItemCheck = 2131427350;
			
			public const int NewTripFragmentMenu = 2131427338;
			
			public const int NewTripMenu = 2131427339;
			
			public const int NewTripOptionsMenu = 2131427351;
			
			public const int NewTripTabletMenu = 2131427340;
			
			public const int SaveAndResetOptionsMenu = 2131427352;
			
			public const int TripBookMenu = 2131427341;
			
			public const int TripDetailMenu = 2131427342;
			
			public const int TripInProgressFragmentMenu = 2131427343;
			
			public const int TripInProgressMenu = 2131427344;
			
			public const int TripMapFragment = 2131427353;
			
			public const int VehicleServiceDetailActionbar = 2131427354;
			
			public const int VehicleServiceDetailActivityMenu = 2131427345;
			
			public const int VehicleServiceEditFragmentMenu = 2131427346;
			
			public const int editDeleteMenu = 2131427355;
			
			public const int edit_trip = 2131427356;
			
			public const int expenses_menu = 2131427357;
			
			public const int fuelup_detail_menu = 2131427358;
			
			public const int new_trip = 2131427359;
			
			public const int retaining_options_menu = 2131427360;
			
			public const int save = 2131427361;
			
			public const int saveCancelMenu = 2131427362;
			
			public const int save_menu = 2131427363;
			
			public const int startStopTripMenu = 2131427364;
			
			public const int tripInProgress = 2131427365;
			
			public const int trip_detail_menu = 2131427366;
			
			static Menu() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public class String {
			
			public const int AccountSettings_requirePremiumError = 2131296861;
			
			public const int AddExpense = 2131296862;
			
			public const int AddExpenseFragment_NoVehicle = 2131296759;
			
			public const int AddExpense_AddExpense = 2131296781;
			
			public const int AddExpense_Category = 2131296773;
			
			public const int AddExpense_Cost = 2131296709;
			
			public const int AddExpense_Date = 2131296708;
			
			public const int AddExpense_Note = 2131296711;
			
			public const int AddExpense_Save = 2131296712;
			
			public const int AddExpense_Tags = 2131296710;
			
			public const int AddExpense_Validation_EnterCost = 2131296769;
			
			public const int AddExpense_Validation_PleaseCorrect = 2131296714;
			
			public const int AddExpense_VehicleOdometer = 2131296713;
			
			public const int AddFuelUp = 2131296692;
			
			public const int AddFuelUp_Cost = 2131296697;
			
			public const int AddFuelUp_CostPer = 2131296698;
			
			public const int AddFuelUp_FuelUpDate = 2131296693;
			
			public const int AddFuelUp_FullTank = 2131296695;
			
			public const int AddFuelUp_MissedPreviousFuelUp = 2131296696;
			
			public const int AddFuelUp_Note = 2131296706;
			
			public const int AddFuelUp_Save = 2131296707;
			
			public const int AddFuelUp_Tags = 2131296705;
			
			public const int AddFuelUp_Validation_EnterCost = 2131296701;
			
			public const int AddFuelUp_Validation_EnterCostPerUnit = 2131296702;
			
			public const int AddFuelUp_Validation_EnterVolume = 2131296703;
			
			public const int AddFuelUp_Validation_PleaseCorrect = 2131296704;
			
			public const int AddFuelUp_Validation_SelectVehicle = 2131296700;
			
			public const int AddFuelUp_VehicleOdometer = 2131296694;
			
			public const int AddFuelUp_Volume = 2131296699;
			
			public const int AddManualEntry_SelectVehicle = 2131296621;
			
			public const int AddManualEntry_ValidationError = 2131296622;
			
			public const int AddTrip = 2131296863;
			
			public const int AddTripEntry = 2131296256;
			
			public const int AddTripEntry_Distance = 2131296257;
			
			public const int AddTripEntry_End = 2131296258;
			
			public const int AddTripEntry_EndDate_Hint = 2131296259;
			
			public const int AddTripEntry_EndTime_Hint = 2131296260;
			
			public const int AddTripEntry_Odometer = 2131296261;
			
			public const int AddTripEntry_Ok = 2131296262;
			
			public const int AddTripEntry_Purpose = 2131296774;
			
			public const int AddTripEntry_Save = 2131296263;
			
			public const int AddTripEntry_Start = 2131296264;
			
			public const int AddTripEntry_StartDate_Hint = 2131296265;
			
			public const int AddTripEntry_StartTime_Hint = 2131296266;
			
			public const int AddTripEntry_Tags = 2131296267;
			
			public const int AddTripEntry_TripName = 2131296268;
			
			public const int AddTripEntry_TripName_Hint = 2131296269;
			
			public const int AddTripEntry_Validator_EndDate = 2131296270;
			
			public const int AddTripEntry_Validator_EndDateTimeGreater = 2131296271;
			
			public const int AddTripEntry_Validator_EndOdometerGreater = 2131296272;
			
			public const int AddTripEntry_Validator_EndTime = 2131296273;
			
			public const int AddTripEntry_Validator_StartDate = 2131296274;
			
			public const int AddTripEntry_Validator_StartTime = 2131296275;
			
			public const int AddTripEntry_Validator_TripName = 2131296543;
			
			public const int AddTripEntry_Vehicle = 2131296276;
			
			public const int AddVehicleService = 2131296831;
			
			public const int AddVehicleService_Cost = 2131296807;
			
			public const int AddVehicleService_Date = 2131296805;
			
			public const int AddVehicleService_Note = 2131296809;
			
			public const int AddVehicleService_Save = 2131296810;
			
			public const int AddVehicleService_Services = 2131296804;
			
			public const int AddVehicleService_Tags = 2131296808;
			
			public const int AddVehicleService_VehicleOdometer = 2131296806;
			
			public const int AdjustLastTripOdometerInfoHeaderText = 2131296864;
			
			public const int AdjustLastTripOdometerInfoMessageText = 2131296865;
			
			public const int AlertAcquiringGPS = 2131296866;
			
			public const int AlreadyTracking = 2131296867;
			
			public const int AppRating_CannotLaunchMarket = 2131296596;
			
			public const int AppRating_IfYouEnjoyUsingApp = 2131296594;
			
			public const int AppRating_Later = 2131296591;
			
			public const int AppRating_NoThanks = 2131296590;
			
			public const int AppRating_OnlyApplicationsDownloadedFrom = 2131296595;
			
			public const int AppRating_RateApp = 2131296592;
			
			public const int AppRating_RateUs = 2131296593;
			
			public const int App_Name_Plain = 2131296868;
			
			public const int ApplicationLabel = 2131296277;
			
			public const int AttributeDriver = 2131296869;
			
			public const int AttributePassenger = 2131296870;
			
			public const int AttributePrivate = 2131296871;
			
			public const int AttributeShared = 2131296872;
			
			public const int AutoStart = 2131296583;
			
			public const int AutoStart_AutoStart = 2131296782;
			
			public const int AutoStart_BluetoothConnected_Message = 2131296659;
			
			public const int AutoStart_BluetoothDevices = 2131296585;
			
			public const int AutoStart_BluetoothDisconnected_Message = 2131296660;
			
			public const int AutoStart_BluetoothSettings = 2131296588;
			
			public const int AutoStart_Bluetooth_Tab = 2131296847;
			
			public const int AutoStart_Charger = 2131296845;
			
			public const int AutoStart_Charger_Description = 2131296846;
			
			public const int AutoStart_Charger_Tab = 2131296848;
			
			public const int AutoStart_Description = 2131296611;
			
			public const int AutoStart_Enabled = 2131296584;
			
			public const int AutoStart_LastUsedParameters = 2131296771;
			
			public const int AutoStart_NoBluetoothModule = 2131296589;
			
			public const int AutoStart_PairedBluetoothDevices = 2131296613;
			
			public const int AutoStart_Settings = 2131296612;
			
			public const int AutoStart_ThereAreNoBluetoothDevices = 2131296586;
			
			public const int AutoStart_Vehicle = 2131296772;
			
			public const int AutoStart_YourBluetoothIsTurnedOff = 2131296587;
			
			public const int Automations_Title = 2131296873;
			
			public const int Cancel = 2131296874;
			
			public const int CommandCancel = 2131296875;
			
			public const int CommandContinue = 2131296876;
			
			public const int Common_premiumServices = 2131296877;
			
			public const int Common_sharingFailed = 2131296878;
			
			public const int Dashboard = 2131296278;
			
			public const int Dashboard_AutoStart = 2131296582;
			
			public const int Dashboard_AutoStart_Off = 2131296658;
			
			public const int Dashboard_AutoStart_On = 2131296657;
			
			public const int Dashboard_Bonus = 2131296544;
			
			public const int Dashboard_EarnBonusWhileFree = 2131296279;
			
			public const int Dashboard_EarnBonusWhileOnTrial = 2131296280;
			
			public const int Dashboard_Expenses = 2131296761;
			
			public const int Dashboard_Info = 2131296581;
			
			public const int Dashboard_NewTrip = 2131296281;
			
			public const int Dashboard_Plans = 2131296282;
			
			public const int Dashboard_Premium = 2131296283;
			
			public const int Dashboard_Settings = 2131296284;
			
			public const int Dashboard_Support = 2131296285;
			
			public const int Dashboard_TripBook = 2131296286;
			
			public const int Dashboard_TripInProgress = 2131296287;
			
			public const int Data_DaysLeftPlural = 2131296288;
			
			public const int Data_HoursLeftPlural = 2131296289;
			
			public const int Data_MinutesLeftPlural = 2131296290;
			
			public const int Data_TrackOrigin_MobileAppGpsTracking = 2131296291;
			
			public const int Data_TrackOrigin_MobileAppManuallyAdded = 2131296292;
			
			public const int Data_TrackOrigin_MobileAppNonGpsTracking = 2131296293;
			
			public const int Data_TrackOrigin_WebManuallyAdded = 2131296294;
			
			public const int DeleteExpenseMessageTitle = 2131296879;
			
			public const int DeleteFuelUpMessageBody = 2131296880;
			
			public const int DurationUnit = 2131296881;
			
			public const int EditExpense = 2131296676;
			
			public const int EditExpenseFragment_NoVehicle = 2131296760;
			
			public const int EditExpense_Category = 2131296775;
			
			public const int EditExpense_Cost = 2131296718;
			
			public const int EditExpense_Date = 2131296716;
			
			public const int EditExpense_Note = 2131296720;
			
			public const int EditExpense_Save = 2131296721;
			
			public const int EditExpense_Tags = 2131296719;
			
			public const int EditExpense_Validation_PleaseCorrect = 2131296715;
			
			public const int EditExpense_VehicleOdometer = 2131296717;
			
			public const int EditFuelUp = 2131296677;
			
			public const int EditFuelUpVehicleSelectorFootNote = 2131296882;
			
			public const int EditFuelUp_Cost = 2131296678;
			
			public const int EditFuelUp_CostPer = 2131296679;
			
			public const int EditFuelUp_FuelUpDate = 2131296684;
			
			public const int EditFuelUp_FullTank = 2131296686;
			
			public const int EditFuelUp_MissedPreviousFuelUp = 2131296687;
			
			public const int EditFuelUp_Note = 2131296689;
			
			public const int EditFuelUp_Save = 2131296690;
			
			public const int EditFuelUp_Tags = 2131296688;
			
			public const int EditFuelUp_Validation_EnterVolume = 2131296682;
			
			public const int EditFuelUp_Validation_PleaseCorrect = 2131296683;
			
			public const int EditFuelUp_Validation_SelectVehicle = 2131296681;
			
			public const int EditFuelUp_VehicleOdometer = 2131296685;
			
			public const int EditFuelUp_Volume = 2131296680;
			
			public const int EditTrip = 2131296295;
			
			public const int EditTrip_AddressFrom = 2131296296;
			
			public const int EditTrip_AddressFrom_Hint = 2131296297;
			
			public const int EditTrip_AddressTo = 2131296298;
			
			public const int EditTrip_AddressTo_Hint = 2131296299;
			
			public const int EditTrip_Distance = 2131296300;
			
			public const int EditTrip_End = 2131296301;
			
			public const int EditTrip_InvisibleToAdmin = 2131296625;
			
			public const int EditTrip_LocationVisibility = 2131296302;
			
			public const int EditTrip_Odometer = 2131296303;
			
			public const int EditTrip_Purpose = 2131296776;
			
			public const int EditTrip_Save = 2131296304;
			
			public const int EditTrip_Start = 2131296305;
			
			public const int EditTrip_Tags = 2131296306;
			
			public const int EditTrip_TripName = 2131296307;
			
			public const int EditTrip_TripName_Hint = 2131296308;
			
			public const int EditTrip_TripVisibilityToAdmin = 2131296623;
			
			public const int EditTrip_VisibleToAdmin = 2131296624;
			
			public const int EditVehicleService = 2131296833;
			
			public const int EditVehicleService_Category = 2131296819;
			
			public const int EditVehicleService_Cost = 2131296822;
			
			public const int EditVehicleService_Date = 2131296820;
			
			public const int EditVehicleService_Note = 2131296824;
			
			public const int EditVehicleService_Save = 2131296825;
			
			public const int EditVehicleService_Tags = 2131296823;
			
			public const int EditVehicleService_VehicleOdometer = 2131296821;
			
			public const int ErrorMessage = 2131296883;
			
			public const int ErrorTitle = 2131296884;
			
			public const int Error_EndTimeBeforeStartTime = 2131296885;
			
			public const int Error_MissingEndDate = 2131296886;
			
			public const int Error_MissingEndTime = 2131296887;
			
			public const int Error_MissingStartDate = 2131296888;
			
			public const int Error_MissingStartTime = 2131296889;
			
			public const int Error_MissingTripName = 2131296890;
			
			public const int Error_OutOfBoundsOdometerEnd = 2131296891;
			
			public const int Error_UpdateOperationFailed = 2131296892;
			
			public const int ExpenseAdd_Warning_Cost = 2131296893;
			
			public const int ExpenseCategorySelector_FullModeHeader = 2131296826;
			
			public const int ExpenseCategorySelector_NoneOption = 2131296791;
			
			public const int ExpenseCategoryString_None = 2131296834;
			
			public const int ExpenseConsumptionString_NA = 2131296842;
			
			public const int ExpenseCostPerMileageString_NA = 2131296841;
			
			public const int ExpenseDetail = 2131296722;
			
			public const int ExpenseDetail_Cancel = 2131296725;
			
			public const int ExpenseDetail_Category = 2131296770;
			
			public const int ExpenseDetail_Cost = 2131296728;
			
			public const int ExpenseDetail_Date = 2131296727;
			
			public const int ExpenseDetail_DeleteExpense = 2131296723;
			
			public const int ExpenseDetail_Note = 2131296731;
			
			public const int ExpenseDetail_Odometer = 2131296730;
			
			public const int ExpenseDetail_ReallyDelete = 2131296724;
			
			public const int ExpenseDetail_Tags = 2131296732;
			
			public const int ExpenseDetail_Vehicle = 2131296729;
			
			public const int ExpenseDetail_Yes = 2131296726;
			
			public const int ExpenseDetailsDeleteCancelText = 2131296894;
			
			public const int ExpenseDetailsDeleteHeaderText = 2131296895;
			
			public const int ExpenseDetailsDeleteMessageText = 2131296896;
			
			public const int ExpenseDetailsDeleteSubmitText = 2131296897;
			
			public const int ExpenseDistanceString_NA = 2131296840;
			
			public const int ExpenseEnterTotalCost = 2131296898;
			
			public const int ExpenseIsTankFullString_No = 2131296837;
			
			public const int ExpenseIsTankFullString_Yes = 2131296836;
			
			public const int ExpenseListPicker_FullModeHeader = 2131296811;
			
			public const int ExpenseMissedPreviousString_No = 2131296839;
			
			public const int ExpenseMissedPreviousString_Yes = 2131296838;
			
			public const int ExpensePurchase = 2131296899;
			
			public const int ExpenseType_All = 2131296799;
			
			public const int ExpenseType_General = 2131296800;
			
			public const int ExpenseType_Refuel = 2131296801;
			
			public const int ExpenseType_Service = 2131296802;
			
			public const int Expenses = 2131296667;
			
			public const int ExpensesActivity_ToManageFuelUpExpenses = 2131296762;
			
			public const int ExpensesActivity_ToManageVehicleServiceExpenses = 2131296844;
			
			public const int ExpensesFragment_ExpenseType = 2131296766;
			
			public const int ExpensesFragment_FilterDone = 2131296767;
			
			public const int ExpensesFragment_TotalExpensesPlural = 2131296765;
			
			public const int Expenses_AddRefuel = 2131296783;
			
			public const int Expenses_AddVehicle = 2131296785;
			
			public const int Expenses_CancelAddRefuel = 2131296786;
			
			public const int Expenses_Consumption = 2131296673;
			
			public const int Expenses_Expenses = 2131296672;
			
			public const int Expenses_Menu_AddExpense = 2131296674;
			
			public const int Expenses_Menu_AddFuelUp = 2131296675;
			
			public const int Expenses_Menu_AddVehicleService = 2131296803;
			
			public const int Expenses_Services = 2131296843;
			
			public const int Expenses_TapToLoadMore = 2131296691;
			
			public const int Expenses_ToManageRefuelExpenses = 2131296784;
			
			public const int Expenses_Type_FuelUp = 2131296670;
			
			public const int Expenses_Type_General = 2131296669;
			
			public const int Expenses_Type_Service = 2131296671;
			
			public const int Expenses_Type_Undefined = 2131296668;
			
			public const int ExportToCsv_CompletedSuccessfully = 2131296900;
			
			public const int ExportToCsv_ErrorWhileSaving = 2131296901;
			
			public const int ExportToCsv_ExternalStorageNotAvailable = 2131296902;
			
			public const int ExportToCsv_ShareDialogHeader = 2131296903;
			
			public const int ExportedDataFragment_ExportError = 2131296904;
			
			public const int ExportedDataFragment_ExportIntentTitle = 2131296905;
			
			public const int ExportedDataFragment_ExportSuccessfull = 2131296906;
			
			public const int ExportedDataFragment_ExternalStorageUnavailable = 2131296907;
			
			public const int ForecastEstimatedEnd = 2131296908;
			
			public const int Friends = 2131296909;
			
			public const int FriendsDesc = 2131296910;
			
			public const int FriendsOfFriends = 2131296911;
			
			public const int FriendsOfFriendsDesc = 2131296912;
			
			public const int FromPlaceOrAddress = 2131296913;
			
			public const int FuelUpAdd_VehicleSelector_DefaultString = 2131296914;
			
			public const int FuelUpAdd_Warning_PleaseSelectVehicle = 2131296915;
			
			public const int FuelUpDetail = 2131296733;
			
			public const int FuelUpDetail_AverageConsumption = 2131296739;
			
			public const int FuelUpDetail_Cost = 2131296735;
			
			public const int FuelUpDetail_CostPer = 2131296741;
			
			public const int FuelUpDetail_Date = 2131296734;
			
			public const int FuelUpDetail_Distance = 2131296738;
			
			public const int FuelUpDetail_FullTank = 2131296742;
			
			public const int FuelUpDetail_MissedPrevious = 2131296743;
			
			public const int FuelUpDetail_Note = 2131296745;
			
			public const int FuelUpDetail_Odometer = 2131296737;
			
			public const int FuelUpDetail_Tags = 2131296744;
			
			public const int FuelUpDetail_Vehicle = 2131296736;
			
			public const int FuelUpDetail_Volume = 2131296740;
			
			public const int FuelUps_Average = 2131296746;
			
			public const int FuelUps_Cancel = 2131296749;
			
			public const int FuelUps_DeleteExpense = 2131296747;
			
			public const int FuelUps_NotAvailable_Shortcut = 2131296751;
			
			public const int FuelUps_ReallyDelete = 2131296748;
			
			public const int FuelUps_TapToLoadMore = 2131296752;
			
			public const int FuelUps_TotalAverageConsumptionEmptyUnit = 2131296916;
			
			public const int FuelUps_TotalAverageConsumptionText = 2131296917;
			
			public const int FuelUps_TotalFuelUpsPlural = 2131296768;
			
			public const int FuelUps_Yes = 2131296750;
			
			public const int FuelingsFragment_LoadMore = 2131296918;
			
			public const int GenericPurchase_BuyPayPalOrCreditCard = 2131296777;
			
			public const int GeocodedPlace = 2131296919;
			
			public const int GpsTracking = 2131296920;
			
			public const int GpsTrackingDescription = 2131296921;
			
			public const int GpsTrackingOptionControl_Duration = 2131296309;
			
			public const int GpsTrackingOptionControl_Duration_Subtitle = 2131296310;
			
			public const int GpsTrackingOptionControl_Location = 2131296311;
			
			public const int GpsTrackingOptionControl_Location_Subtitle = 2131296312;
			
			public const int InAppPurchase_AppstoreDisabled = 2131296630;
			
			public const int InAppPurchase_Buy = 2131296626;
			
			public const int InAppPurchase_BuyWithParam = 2131296627;
			
			public const int InAppPurchase_CloudSubscription = 2131296633;
			
			public const int InAppPurchase_Error = 2131296631;
			
			public const int InAppPurchase_NetworkDown = 2131296629;
			
			public const int InAppPurchase_ProductDataHasNotBeenDownloaded = 2131296632;
			
			public const int InAppPurchase_PurchaseProblem = 2131296628;
			
			public const int LoadMore = 2131296922;
			
			public const int LocationEditor_AddressFrom = 2131296313;
			
			public const int LocationEditor_AddressPlace_Hint = 2131296314;
			
			public const int LocationEditor_AddressTo = 2131296315;
			
			public const int LocationEditor_EndAddressPlace_Hint = 2131296316;
			
			public const int LocationEditor_GetCurrentPosition = 2131296636;
			
			public const int LocationEditor_Gps = 2131296317;
			
			public const int LocationEditor_GpsPosition = 2131296318;
			
			public const int LocationEditor_GpsPosition_Formatted = 2131296319;
			
			public const int LocationEditor_Place = 2131296320;
			
			public const int LocationEditor_PlaceOrTypeAddress = 2131296635;
			
			public const int LocationEditor_SearchingForGps = 2131296321;
			
			public const int LocationEditor_StartAddressPlace_Hint = 2131296322;
			
			public const int LocationEditor_ToChooseFromPlaces = 2131296634;
			
			public const int Login_Loading = 2131296323;
			
			public const int Login_PleaseWait = 2131296324;
			
			public const int MainScreen_NewTripParameters = 2131296638;
			
			public const int MainScreen_Trip = 2131296637;
			
			public const int ManualTracking = 2131296923;
			
			public const int ManualTrackingDescription = 2131296924;
			
			public const int Menu_AddTripEntry = 2131296325;
			
			public const int Menu_CancelTripSharing = 2131296326;
			
			public const int Menu_Delete = 2131296327;
			
			public const int Menu_DuplicateTrip = 2131296328;
			
			public const int Menu_Edit = 2131296329;
			
			public const int Menu_ExportTripAsGpx = 2131296330;
			
			public const int Menu_ExportTripAsKml = 2131296331;
			
			public const int Menu_ExportTripBookAsCsv = 2131296332;
			
			public const int Menu_Save = 2131296333;
			
			public const int Menu_Settings = 2131296334;
			
			public const int Menu_ShareTrip = 2131296335;
			
			public const int Menu_Start = 2131296336;
			
			public const int Menu_Stop = 2131296337;
			
			public const int Menu_SyncNow = 2131296338;
			
			public const int Menu_SyncNow_Syncing_Toast = 2131296339;
			
			public const int Menu_TripBook = 2131296340;
			
			public const int MessageConsumptionNoVehicle = 2131296925;
			
			public const int MessageNo = 2131296926;
			
			public const int MessageServicesNoVehicle = 2131296927;
			
			public const int MessageYes = 2131296928;
			
			public const int Messages_CannotReachServer = 2131296341;
			
			public const int Messages_DoYouReallyWantToStop = 2131296558;
			
			public const int Messages_InternetConnectionProblem_CancelButton = 2131296564;
			
			public const int Messages_InternetConnectionProblem_RetryButton = 2131296563;
			
			public const int Messages_InternetConnectionProblem_Text = 2131296562;
			
			public const int Messages_InternetConnectionProblem_Title = 2131296561;
			
			public const int Messages_StopTracking = 2131296557;
			
			public const int Messages_SyncAlsoTrackingData = 2131296342;
			
			public const int Messages_TapHereToContinueTracking = 2131296556;
			
			public const int Month = 2131296929;
			
			public const int More = 2131296930;
			
			public const int MyAccount = 2131296931;
			
			public const int MyTrackPlaceOrAddress = 2131296932;
			
			public const int NavigatingToTrip = 2131296933;
			
			public const int NewTrip = 2131296343;
			
			public const int NewTrip_AddressFrom = 2131296344;
			
			public const int NewTrip_AddressFrom_Hint = 2131296345;
			
			public const int NewTrip_AdjustLastTripOdometerEnd = 2131296661;
			
			public const int NewTrip_ContinuousGpsTracking = 2131296346;
			
			public const int NewTrip_DurationModeText = 2131296620;
			
			public const int NewTrip_GpsDialog_Cancel = 2131296788;
			
			public const int NewTrip_GpsDialog_Settings = 2131296787;
			
			public const int NewTrip_GpsProviderDisabledMessage = 2131296934;
			
			public const int NewTrip_GpsProviderDisabledTitle = 2131296935;
			
			public const int NewTrip_GpsTracking = 2131296347;
			
			public const int NewTrip_Label = 2131296936;
			
			public const int NewTrip_Last = 2131296618;
			
			public const int NewTrip_LastTripAdjustment = 2131296662;
			
			public const int NewTrip_LastTripAdjustment_Info = 2131296663;
			
			public const int NewTrip_LastTripAdjustment_Ok = 2131296664;
			
			public const int NewTrip_LocationVisibility = 2131296348;
			
			public const int NewTrip_Purpose = 2131296778;
			
			public const int NewTrip_RecordTripDetails = 2131296349;
			
			public const int NewTrip_Start = 2131296350;
			
			public const int NewTrip_StartLocation = 2131296351;
			
			public const int NewTrip_SyncInProgress = 2131296937;
			
			public const int NewTrip_Tags = 2131296352;
			
			public const int NewTrip_Tags_Edit = 2131296353;
			
			public const int NewTrip_Tags_NoTags = 2131296354;
			
			public const int NewTrip_Track = 2131296619;
			
			public const int NewTrip_TripName = 2131296355;
			
			public const int NewTrip_TripName_Hint = 2131296356;
			
			public const int NewTrip_VehicleOdometer = 2131296357;
			
			public const int No = 2131296938;
			
			public const int NoAvailableTags = 2131296939;
			
			public const int NoInternetConnectionScreen_Retry = 2131296542;
			
			public const int NoInternetConnectionScreen_Text = 2131296541;
			
			public const int NoPlaceFound = 2131296940;
			
			public const int NoVehiclesAddedMessageBody = 2131296941;
			
			public const int NoVehiclesAddedMessageTitle = 2131296942;
			
			public const int Notification_StopTrip = 2131296943;
			
			public const int OK = 2131296944;
			
			public const int OKMessageText = 2131296945;
			
			public const int OdometerControl_Ok = 2131296779;
			
			public const int Odometer_CalibrateOdometer = 2131296358;
			
			public const int Odometer_Validation_OdometerEndHigher = 2131296359;
			
			public const int Odometer_Validation_OdometerStartLower = 2131296360;
			
			public const int Ok = 2131296946;
			
			public const int Plans = 2131296361;
			
			public const int Plans_BuyOnePremiumLicense = 2131296574;
			
			public const int Plans_BuyOnePremiumLicenseGoogle = 2131296860;
			
			public const int Plans_CheckPricing = 2131296573;
			
			public const int Plans_CloudSync = 2131296569;
			
			public const int Plans_CurrentPlan = 2131296566;
			
			public const int Plans_Feature = 2131296567;
			
			public const int Plans_Free = 2131296362;
			
			public const int Plans_Free_Text = 2131296363;
			
			public const int Plans_GoPremium = 2131296364;
			
			public const int Plans_Loading = 2131296575;
			
			public const int Plans_MobileApp = 2131296568;
			
			public const int Plans_Month = 2131296579;
			
			public const int Plans_NoRiskMoneyBackGuarantee = 2131296853;
			
			public const int Plans_PaymentProcessedSuccessfully = 2131296577;
			
			public const int Plans_Premium = 2131296365;
			
			public const int Plans_PremiumPlans = 2131296368;
			
			public const int Plans_Premium_Text1 = 2131296366;
			
			public const int Plans_Premium_Text2 = 2131296367;
			
			public const int Plans_Reports = 2131296570;
			
			public const int Plans_Stats = 2131296571;
			
			public const int Plans_SyncWithVezmaFailed = 2131296576;
			
			public const int Plans_TripSharing = 2131296572;
			
			public const int Plans_Year = 2131296580;
			
			public const int Plans_YouAlreadyHavePaidAccount = 2131296578;
			
			public const int PleaseWait = 2131296947;
			
			public const int ReferFriend = 2131296369;
			
			public const int ReferFriend_50Kilometers = 2131296948;
			
			public const int ReferFriend_BonusForYou = 2131296370;
			
			public const int ReferFriend_BonusForYou_Text = 2131296371;
			
			public const int ReferFriend_BonusForYourFriend = 2131296372;
			
			public const int ReferFriend_BonusForYourFriend_Text = 2131296373;
			
			public const int ReferFriend_CantReferAfterTrialExpiredMessage = 2131296374;
			
			public const int ReferFriend_Note = 2131296375;
			
			public const int ReferFriend_Note_Text = 2131296376;
			
			public const int ReferFriend_PostRefferalLink = 2131296555;
			
			public const int ReferFriend_ReferralLinkMessage = 2131296377;
			
			public const int ReferFriend_ReferralLinkTitle = 2131296378;
			
			public const int ReferFriend_SendByEmail = 2131296949;
			
			public const int ReferFriend_SendLinkViaEmail = 2131296554;
			
			public const int ReferFriend_SendReferralLinkToFriends = 2131296379;
			
			public const int ReferFriend_Subject = 2131296950;
			
			public const int SDCard_NotAvailable = 2131296951;
			
			public const int SeamlessLogin_CannotConnectToServer_Toast = 2131296380;
			
			public const int SelectCategoryNoCategory = 2131296952;
			
			public const int Services_BusinessSubscription = 2131296381;
			
			public const int Services_CannotReachServer = 2131296382;
			
			public const int Services_ConnectedAndSyncing = 2131296383;
			
			public const int Services_Connecting = 2131296384;
			
			public const int Services_Expired = 2131296385;
			
			public const int Services_Gps = 2131296386;
			
			public const int Services_InSync = 2131296387;
			
			public const int Services_NoGpsReceived = 2131296388;
			
			public const int Services_PremiumTrial = 2131296389;
			
			public const int Services_ProSubscription = 2131296390;
			
			public const int Services_RetryingConnectionIn = 2131296391;
			
			public const int Services_RetryingToSyncIn = 2131296392;
			
			public const int Services_SyncAlsoTrackingData = 2131296393;
			
			public const int Services_Trial_Formatted = 2131296394;
			
			public const int Settings = 2131296395;
			
			public const int Settings_About = 2131296396;
			
			public const int Settings_AccessWebApp = 2131296397;
			
			public const int Settings_Account = 2131296398;
			
			public const int Settings_Active = 2131296642;
			
			public const int Settings_Admin = 2131296665;
			
			public const int Settings_AdminAt = 2131296399;
			
			public const int Settings_ApplicationExit = 2131296547;
			
			public const int Settings_ApplicationUsesSkydrive = 2131296851;
			
			public const int Settings_Auto = 2131296643;
			
			public const int Settings_AutomaticallyCloseTrack = 2131296548;
			
			public const int Settings_BackgroundBehaviour = 2131296849;
			
			public const int Settings_Copyright = 2131296400;
			
			public const int Settings_Currency = 2131296758;
			
			public const int Settings_CurrencyFormat = 2131296756;
			
			public const int Settings_CurrencySymbol = 2131296757;
			
			public const int Settings_CurrentInfo = 2131296763;
			
			public const int Settings_CurrentInfo_Subtitle = 2131296764;
			
			public const int Settings_Feedback_AppreciateReview = 2131296603;
			
			public const int Settings_Feedback_Cancel = 2131296602;
			
			public const int Settings_Feedback_Confused = 2131296598;
			
			public const int Settings_Feedback_ContactUs = 2131296601;
			
			public const int Settings_Feedback_Happy = 2131296597;
			
			public const int Settings_Feedback_HelpCenter = 2131296604;
			
			public const int Settings_Feedback_HowDoYouFeelAboutApp = 2131296608;
			
			public const int Settings_Feedback_RateApp = 2131296600;
			
			public const int Settings_Feedback_TellHowToMakeBetter = 2131296607;
			
			public const int Settings_Feedback_Unhappy = 2131296599;
			
			public const int Settings_Feedback_UnhappyQuestion = 2131296606;
			
			public const int Settings_Feedback_VisitHelpCenterOrContact = 2131296605;
			
			public const int Settings_FormatExample = 2131296754;
			
			public const int Settings_FuelingUnits = 2131296753;
			
			public const int Settings_Help = 2131296646;
			
			public const int Settings_HelpCenter = 2131296401;
			
			public const int Settings_HomeScreen = 2131296549;
			
			public const int Settings_Language = 2131296402;
			
			public const int Settings_LastSyncOn = 2131296403;
			
			public const int Settings_LastSyncOn_Formatted = 2131296404;
			
			public const int Settings_LeaveFeedback = 2131296609;
			
			public const int Settings_LeaveFeedbackSubtitle = 2131296610;
			
			public const int Settings_LegalInformation = 2131296405;
			
			public const int Settings_LogOut = 2131296406;
			
			public const int Settings_LogOutSubtitle = 2131296407;
			
			public const int Settings_MemberAt = 2131296408;
			
			public const int Settings_MoneyFormat = 2131296755;
			
			public const int Settings_NotActive = 2131296641;
			
			public const int Settings_NotYetSynchronized = 2131296640;
			
			public const int Settings_Other = 2131296545;
			
			public const int Settings_Plan = 2131296409;
			
			public const int Settings_PlanSubtitle_FreeUpgradeToPremium = 2131296410;
			
			public const int Settings_PlanSubtitle_UnlimitedTrial = 2131296411;
			
			public const int Settings_PrivacyStatement = 2131296546;
			
			public const int Settings_Product = 2131296412;
			
			public const int Settings_ReferFriend = 2131296413;
			
			public const int Settings_ReferFriendSubtitle = 2131296414;
			
			public const int Settings_Regional = 2131296415;
			
			public const int Settings_RunUnderLockScreen = 2131296850;
			
			public const int Settings_ShowStartTile = 2131296550;
			
			public const int Settings_Sorry = 2131296648;
			
			public const int Settings_Support = 2131296416;
			
			public const int Settings_SyncMode = 2131296417;
			
			public const int Settings_SyncMode_AutoWifiOnly = 2131296418;
			
			public const int Settings_SyncMode_AutoWifiOrDataPlan = 2131296419;
			
			public const int Settings_SyncMode_WorkOfflineAndSyncManually = 2131296420;
			
			public const int Settings_SyncMode_WorkOfflineAndSyncManually_iOS = 2131296666;
			
			public const int Settings_SyncNow = 2131296421;
			
			public const int Settings_SyncToVezma = 2131296644;
			
			public const int Settings_SyncToWebApp = 2131296422;
			
			public const int Settings_Tags = 2131296423;
			
			public const int Settings_TagsSubtitle = 2131296424;
			
			public const int Settings_TakeTour = 2131296425;
			
			public const int Settings_TakeTourSubtitle = 2131296426;
			
			public const int Settings_TeamRole = 2131296427;
			
			public const int Settings_ThisFeatureTransfersYourData = 2131296647;
			
			public const int Settings_UnableToSendMailFromThisDevice = 2131296649;
			
			public const int Settings_Units = 2131296428;
			
			public const int Settings_Units_Kilometers = 2131296429;
			
			public const int Settings_Units_MilesFeet = 2131296430;
			
			public const int Settings_Units_MilesYards = 2131296431;
			
			public const int Settings_Units_NauticalMiles = 2131296432;
			
			public const int Settings_User = 2131296433;
			
			public const int Settings_Vehicles = 2131296434;
			
			public const int Settings_VehiclesSubtitle = 2131296435;
			
			public const int Settings_VezmaAccountInfo = 2131296639;
			
			public const int Settings_WatchVideo = 2131296645;
			
			public const int Settings_WebApplication = 2131296436;
			
			public const int ShortcutMustBeLoggedIn = 2131296953;
			
			public const int ShortcutsMustBeLoggedIn = 2131296954;
			
			public const int Shortcuts_StartNewTrip = 2131296437;
			
			public const int Shortcuts_StartTrip = 2131296438;
			
			public const int Shortcuts_StartTripShortcut = 2131296439;
			
			public const int Shortcuts_StopCurrentTrip = 2131296440;
			
			public const int Shortcuts_StopTrip = 2131296441;
			
			public const int Shortcuts_StopTripShortcut = 2131296442;
			
			public const int Shortcuts_UserNotLoggedIn_CreateShortcuts_Toast = 2131296443;
			
			public const int Shortcuts_UserNotLoggedIn_Toast = 2131296444;
			
			public const int Shortcuts_WebApp = 2131296445;
			
			public const int Shortcuts_WebAppShortcut = 2131296447;
			
			public const int Shortcuts_WebApp_AccessMyDataOnline = 2131296446;
			
			public const int SkyDrive_ExportExpenses = 2131296852;
			
			public const int SkyDrive_ExportSuccessful = 2131296856;
			
			public const int SkyDrive_ExportToSkyDriveWasNotSuccessful = 2131296855;
			
			public const int SkyDrive_ExportingExpenses = 2131296858;
			
			public const int SkyDrive_ExportingTripBook = 2131296857;
			
			public const int SkyDrive_PleaseSignInToYourSkydriveAccount = 2131296859;
			
			public const int SplashScreen_LocationTrackingNotPossible = 2131296448;
			
			public const int SplashScreen_TurnOnGpsSatelliteService = 2131296449;
			
			public const int Splash_GpsDialog_Cancel = 2131296790;
			
			public const int Splash_GpsDialog_Settings = 2131296789;
			
			public const int StartTripShortcut_StartingTrip_Toast = 2131296450;
			
			public const int StartTripShortcut_StoppingCurrentTrip_Toast = 2131296451;
			
			public const int Statistics_Distance = 2131296955;
			
			public const int Statistics_Duration = 2131296956;
			
			public const int StopTripShortcut_NoTripToStop_Toast = 2131296452;
			
			public const int StopTripShortcut_StoppingTrip_Toast = 2131296453;
			
			public const int SyncRequestMessage = 2131296957;
			
			public const int Syncing_connectionRequired = 2131296958;
			
			public const int Syncing_uploadStarted = 2131296959;
			
			public const int TITLE_EDIT_TRIP = 2131296960;
			
			public const int TagSelector_SelectTags = 2131296650;
			
			public const int TagSelector_SelectTagsForTrip = 2131296651;
			
			public const int TagSelector_TagsAreDefinedViaWebInterface = 2131296652;
			
			public const int Tags = 2131296961;
			
			public const int TagsSelector_Apply = 2131296454;
			
			public const int TagsSelector_Cancel = 2131296455;
			
			public const int TagsSelector_ChooseTags = 2131296456;
			
			public const int TagsSelector_NoTagsAvailable = 2131296457;
			
			public const int TagsSelector_NoTagsAvailableMessage = 2131296458;
			
			public const int TagsSelector_Ok = 2131296459;
			
			public const int Tags_None = 2131296655;
			
			public const int Tags_None_StartingLocation = 2131296617;
			
			public const int Tags_None_Universal = 2131296656;
			
			public const int TimePeriodSelectionControl_FullModeHeader = 2131296827;
			
			public const int TimePeriod_AllTime = 2131296798;
			
			public const int TimePeriod_Last3Months = 2131296795;
			
			public const int TimePeriod_Last6Months = 2131296796;
			
			public const int TimePeriod_LastMonth = 2131296794;
			
			public const int TimePeriod_ThisMonth = 2131296793;
			
			public const int TimePeriod_ThisYear = 2131296797;
			
			public const int ToastFromServerLoading = 2131296962;
			
			public const int TotalCost = 2131296963;
			
			public const int TotalCostNotEntered = 2131296964;
			
			public const int Tour = 2131296460;
			
			public const int Trip = 2131296965;
			
			public const int TripBook = 2131296653;
			
			public const int TripBookReportChooseEmail = 2131296966;
			
			public const int TripBookReportFailed = 2131296967;
			
			public const int TripBookReportNoSD = 2131296968;
			
			public const int TripBookSyncCommDone = 2131296969;
			
			public const int TripBook_Distance = 2131296461;
			
			public const int TripBook_Duration = 2131296462;
			
			public const int TripBook_EmptyStateText = 2131296970;
			
			public const int TripBook_ErrorExportingTripBook_RequiresExternalStorage_Toast = 2131296463;
			
			public const int TripBook_ErrorExportingTripBook_Toast = 2131296464;
			
			public const int TripBook_ExportRequiresExternalStorage = 2131296466;
			
			public const int TripBook_ExportTripBook = 2131296467;
			
			public const int TripBook_ExportingTripBook = 2131296465;
			
			public const int TripBook_Loading = 2131296468;
			
			public const int TripBook_NoMoreTripsInTripBook_Toast = 2131296469;
			
			public const int TripBook_Request_ContactingServer_Toast = 2131296470;
			
			public const int TripBook_TapToLoadMore = 2131296471;
			
			public const int TripBook_TripBookExportedTo = 2131296472;
			
			public const int TripDetail = 2131296473;
			
			public const int TripDetail_Average = 2131296474;
			
			public const int TripDetail_AverageSpeed = 2131296475;
			
			public const int TripDetail_Cancel = 2131296476;
			
			public const int TripDetail_Current = 2131296477;
			
			public const int TripDetail_DeleteTrip = 2131296478;
			
			public const int TripDetail_DeleteTrip_Text = 2131296479;
			
			public const int TripDetail_Detail = 2131296480;
			
			public const int TripDetail_Distance = 2131296481;
			
			public const int TripDetail_Duration = 2131296482;
			
			public const int TripDetail_End = 2131296483;
			
			public const int TripDetail_ErrorExportingTrip_RequiresExternalStorage_Toast = 2131296484;
			
			public const int TripDetail_ErrorExportingTrip_Toast = 2131296485;
			
			public const int TripDetail_Expenses = 2131296780;
			
			public const int TripDetail_ExportTrip = 2131296487;
			
			public const int TripDetail_ExportTripToSkydrive = 2131296551;
			
			public const int TripDetail_ExportingTrip = 2131296486;
			
			public const int TripDetail_LocationVisibility_Invisible = 2131296488;
			
			public const int TripDetail_LocationVisibility_Visible = 2131296489;
			
			public const int TripDetail_Map = 2131296490;
			
			public const int TripDetail_Maximum = 2131296491;
			
			public const int TripDetail_MaximumSpeed = 2131296492;
			
			public const int TripDetail_Minimum = 2131296493;
			
			public const int TripDetail_Name = 2131296494;
			
			public const int TripDetail_NotAvailable_Shortcut = 2131296495;
			
			public const int TripDetail_Odometer = 2131296496;
			
			public const int TripDetail_Share = 2131296497;
			
			public const int TripDetail_ShareTrip_ByEmail = 2131296553;
			
			public const int TripDetail_ShareTrip_BySms = 2131296552;
			
			public const int TripDetail_ShareTrip_ContactingServer_Toast = 2131296498;
			
			public const int TripDetail_SharingAvailableToPremiumOnly_Toast = 2131296565;
			
			public const int TripDetail_SharingStatus = 2131296499;
			
			public const int TripDetail_SharingStatus_NotShared = 2131296500;
			
			public const int TripDetail_SharingStatus_Shared = 2131296501;
			
			public const int TripDetail_Speed = 2131296502;
			
			public const int TripDetail_Start = 2131296503;
			
			public const int TripDetail_Statistics = 2131296504;
			
			public const int TripDetail_Tags = 2131296505;
			
			public const int TripDetail_TrackVisibility = 2131296506;
			
			public const int TripDetail_TripExportedTo = 2131296507;
			
			public const int TripDetail_TripSharingCancelled_Toast = 2131296508;
			
			public const int TripDetail_Vehicle = 2131296509;
			
			public const int TripDetail_VehicleOdometer = 2131296510;
			
			public const int TripDetail_Yes = 2131296511;
			
			public const int TripInProgress = 2131296512;
			
			public const int TripInProgress_AddressTo = 2131296513;
			
			public const int TripInProgress_CannotReachServerMessage = 2131296514;
			
			public const int TripInProgress_ContactingServer = 2131296515;
			
			public const int TripInProgress_CurrentOdometer = 2131296615;
			
			public const int TripInProgress_Detail = 2131296516;
			
			public const int TripInProgress_Distance = 2131296517;
			
			public const int TripInProgress_Distance_Lowercase = 2131296518;
			
			public const int TripInProgress_EndLocation = 2131296519;
			
			public const int TripInProgress_EndOdometer = 2131296616;
			
			public const int TripInProgress_Map = 2131296520;
			
			public const int TripInProgress_OdometerEnd = 2131296521;
			
			public const int TripInProgress_Running = 2131296522;
			
			public const int TripInProgress_Share = 2131296523;
			
			public const int TripInProgress_Speed_Lowercase = 2131296524;
			
			public const int TripInProgress_StartOdometer = 2131296614;
			
			public const int TripInProgress_Stop = 2131296525;
			
			public const int TripInProgress_Syncing = 2131296526;
			
			public const int TripInProgress_TripSharingCancelledMessage_Toast = 2131296527;
			
			public const int TripInProgress_confirmationTripStoppedSharing = 2131296971;
			
			public const int TripInProgress_shareTrip = 2131296972;
			
			public const int TripInProgress_title = 2131296973;
			
			public const int TripInProgress_validatingShareStatus = 2131296974;
			
			public const int TripMap_NoGeographicDataMessage = 2131296528;
			
			public const int TripNameControl_NoTripName = 2131296529;
			
			public const int TripPurposeSelectorControl_OfflineModeOption = 2131296975;
			
			public const int TripPurposeSelector_NoneOption = 2131296792;
			
			public const int TripStatisticsUnknown = 2131296976;
			
			public const int TryingToFindPosition = 2131296977;
			
			public const int UIMapView_TripHasNoGeographicDataToShow = 2131296654;
			
			public const int Units_Hour_Shortcut = 2131296530;
			
			public const int Units_Second_Shortcut = 2131296531;
			
			public const int Update_Changelog_Loading = 2131296978;
			
			public const int Update_OfflineCancel = 2131296979;
			
			public const int Update_OfflineFound = 2131296980;
			
			public const int Update_OfflineFoundMessage = 2131296981;
			
			public const int Update_OfflineRetry = 2131296982;
			
			public const int Vehicle = 2131296983;
			
			public const int VehicleControl_NoVehicle = 2131296532;
			
			public const int VehicleManager = 2131296984;
			
			public const int VehicleManagerExpenseDelete = 2131296985;
			
			public const int VehicleManagerExpenseDeleteConfirm = 2131296986;
			
			public const int VehicleNotSelected = 2131296987;
			
			public const int VehicleOdometerControl_NoVehicleTapToSelect = 2131296854;
			
			public const int VehicleReportSuccess = 2131296988;
			
			public const int VehicleSelectorControl_FullModeHeader_FilterByVehicle = 2131296829;
			
			public const int VehicleSelectorControl_OfflineModeOption = 2131296989;
			
			public const int VehicleSelectorControl_Vehicle = 2131296828;
			
			public const int VehicleSelector_SelectVehicle = 2131296559;
			
			public const int VehicleSelector_VehiclesCanBeSelectedCreated = 2131296560;
			
			public const int VehicleServiceDetail = 2131296832;
			
			public const int VehicleServiceDetail_Category = 2131296817;
			
			public const int VehicleServiceDetail_Cost = 2131296813;
			
			public const int VehicleServiceDetail_Date = 2131296812;
			
			public const int VehicleServiceDetail_Note = 2131296818;
			
			public const int VehicleServiceDetail_Odometer = 2131296815;
			
			public const int VehicleServiceDetail_Tags = 2131296816;
			
			public const int VehicleServiceDetail_Vehicle = 2131296814;
			
			public const int VehicleServicesControl_FullModeHeader_ChooseServices = 2131296830;
			
			public const int VehicleServicesControl_None = 2131296835;
			
			public const int VehicleServicesCsvSave = 2131296990;
			
			public const int VehicleServicesCsvSaveError = 2131296991;
			
			public const int VehicleServicesCsvSaveNotPossibleToSaveFile = 2131296992;
			
			public const int VehicleServicesCsvSaveStorageUnavailable = 2131296993;
			
			public const int VehicleServicesCsvSaveSuccessful = 2131296994;
			
			public const int VisibilityPermissionControl_Invisible = 2131296533;
			
			public const int VisibilityPermissionControl_Invisible_Subtitle = 2131296534;
			
			public const int VisibilityPermissionControl_Visible = 2131296535;
			
			public const int VisibilityPermissionControl_Visible_Subtitle = 2131296536;
			
			public const int PrinerenService_NoGpsSignal = 2131296537;
			
			public const int PrinerenService_Tracking = 2131296538;
			
			public const int PrinerenService_WeakGpsSignal = 2131296539;
			
			public const int PrinerenService_GalriRexIsTrackingYou = 2131296540;
			
			public const int WaypointPlaceOrAddress = 2131296995;
			
			public const int Year = 2131296996;
			
			public const int Yes = 2131296997;
			
			public const int activityEditVehicleService = 2131296998;
			
			public const int addFuelUp_missingFields = 2131296999;
			
			public const int addFuelUp_missingPricePerUnit = 2131297000;
			
			public const int addFuelUp_missingTotalCost = 2131297001;
			
			public const int addFuelUp_missingUnitsCount = 2131297002;
			
			public const int addFuelUp_missingVehicle = 2131297003;
			
			public const int addFuelUp_pricePerUnit = 2131297004;
			
			public const int addFuelUp_totalCost = 2131297005;
			
			public const int addFuelUp_unitsCount = 2131297006;
			
			public const int authenticationProgressDialogMessage = 2131297007;
			
			public const int authenticationProgressDialogTitle = 2131297008;
			
			public const int cancel = 2131297009;
			
			public const int cancelLabel = 2131297010;
			
			public const int common_ok = 2131297011;
			
			public const int common_warning = 2131297012;
			
			public const int errorTitle = 2131297013;
			
			public const int formMessageAssetSelect = 2131297014;
			
			public const int formMessageExpenseCost = 2131297015;
			
			public const int formMessageFuelUpCostPerUnit = 2131297016;
			
			public const int formMessageFuelUpTotalCost = 2131297017;
			
			public const int formMessageFuelUpUnitsCount = 2131297018;
			
			public const int fuelUpCostPerUnit = 2131297019;
			
			public const int fuelUpOverview_CostPerMileage = 2131297020;
			
			public const int fuelUpTotalCost = 2131297021;
			
			public const int fuelUpUnitsCount = 2131297022;
			
			public const int global_alertdialog_ok = 2131297023;
			
			public const int gpsRequired = 2131297024;
			
			public const int inSyncMsg_Long = 2131297025;
			
			public const int inapp_admin_only = 2131297026;
			
			public const int inapp_communication_error = 2131297027;
			
			public const int inapp_just_paid = 2131297028;
			
			public const int inapp_sync_up_premium_feature = 2131297029;
			
			public const int new_trip = 2131297030;
			
			public const int new_trip_tariff_expired = 2131297031;
			
			public const int no_internet_connection = 2131297032;
			
			public const int ok = 2131297033;
			
			public const int rateUsHappy = 2131297034;
			
			public const int rateUsHappyDialogTitle = 2131297035;
			
			public const int rateUsHappy_Rate = 2131297036;
			
			public const int rateUsMainDialogTitle = 2131297037;
			
			public const int rateUsNeutral = 2131297038;
			
			public const int rateUsNeutralDialogTitle = 2131297039;
			
			public const int rateUsNeutral_VisitHelpCenter = 2131297040;
			
			public const int rateUsUnhappy = 2131297041;
			
			public const int rateUsUnhappyDialogMessage = 2131297042;
			
			public const int rateUsUnhappyDialogTitle = 2131297043;
			
			public const int rateUsUnhappy_ContactUs = 2131297044;
			
			public const int refer_friend = 2131297045;
			
			public const int registertrip_addservices_empty_content = 2131297046;
			
			public const int registertrip_addservices_empty_title = 2131297047;
			
			public const int retry = 2131297048;
			
			public const int serviceCost = 2131297049;
			
			public const int serviceOdometer = 2131297050;
			
			public const int string_off = 2131297051;
			
			public const int string_on = 2131297052;
			
			public const int subscriptionStatus_PlanExpired = 2131297053;
			
			public const int subscriptionStatus_TrialExpiredChooseSubscription = 2131297054;
			
			public const int syncDisabled = 2131297055;
			
			public const int syncDone = 2131297056;
			
			public const int syncInitiatedManually = 2131297057;
			
			public const int syncIsDisbaled = 2131297058;
			
			public const int syncMode_OnDemand = 2131297059;
			
			public const int syncMode_PlanExpired = 2131297060;
			
			public const int title_settings = 2131297061;
			
			public const int toastUnableToSave = 2131297062;
			
			public const int track_origin_text_android = 2131297063;
			
			public const int track_origin_text_blackberry = 2131297064;
			
			public const int track_origin_text_ios = 2131297065;
			
			public const int track_origin_text_web = 2131297066;
			
			public const int ui_apprating_autoprompt_error = 2131297067;
			
			public const int ui_apprating_autoprompt_message = 2131297068;
			
			public const int ui_apprating_autoprompt_negativebutton = 2131297069;
			
			public const int ui_apprating_autoprompt_neutralbutton = 2131297070;
			
			public const int ui_apprating_autoprompt_positivebutton = 2131297071;
			
			public const int ui_apprating_autoprompt_thankyou = 2131297072;
			
			public const int ui_apprating_autoprompt_title = 2131297073;
			
			public const int userRole_Admin = 2131297074;
			
			public const int userRole_Member = 2131297075;
			
			public const int vehicleServiceAdd_Cost = 2131297076;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Style {
			
			public const int AppBaseThemeLight = 2131361817;
			
			public const int CellContent = 2131361809;
			
			public const int CellContentCenter = 2131361810;
			
			public const int DashboardButton = 2131361804;
			
			public const int DashboardButtonLand = 2131361805;
			
			public const int DashboardIcon = 2131361806;
			
			public const int DashboardLabel = 2131361807;
			
			public const int DashboardMessage = 2131361808;
			
			public const int DefaultTheme = 2131361795;
			
			public const int EditText = 2131361801;
			
			public const int GreenButton = 2131361813;
			
			public const int Line = 2131361803;
			
			public const int MainLayout = 2131361811;
			
			public const int Match = 2131361800;
			
			public const int MyTheme = 2131361816;
			
			public const int SectionHeader = 2131361796;
			
			public const int SectionHeaderHelp = 2131361797;
			
			public const int SpinnerDropDownItemFirstRow = 2131361814;
			
			public const int SpinnerDropDownItemSecondRow = 2131361815;
			
			public const int Standard = 2131361798;
			
			public const int StandardText = 2131361812;
			
			public const int Theme_DefaultTheme = 2131361818;
			
			public const int Theme_HoloDark = 2131361819;
			
			public const int Theme_HoloLight = 2131361820;
			
			public const int Theme_HoloLight_DarkActionBar = 2131361821;
			
			public const int Theme_Splash = 2131361802;
			
			public const int ThemeHoloDark = 2131361794;
			
			public const int ThemeHoloLight = 2131361792;
			
			public const int ThemeHoloLightDarkActionBar = 2131361793;
			
			public const int Wrap = 2131361799;
			
			public const int briveren_TagCategoryTitleTextAppearance = 2131361822;
			
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public class Xml {
			
			public const int preferences = 2130968577;
			
			public const int settings = 2130968576;
			
			static Xml() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
