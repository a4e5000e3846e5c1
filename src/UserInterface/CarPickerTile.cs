/*
 * Fills one car tile in the picker from a ConfigCar, its settings entry and a progress fraction
 * between 0 and 1. A null car clears the tile and marks its type as None. Otherwise it sets the
 * image, the coming-soon, bonus and picked markers, and then shows owned progress bars, prices
 * with any special offer, or neither.
 */
using System.Linq;
using Base;
using Management;
using static UserInterface.UserInterfaceHelper;

namespace UserInterface
{
	public class CarPickerTile : BaseBehaviour
	{
		public UIImageButton Button;
		public UISprite CarImage;
		public UnityEngine.GameObject ComingSoon;
		public UnityEngine.GameObject Picked;

		public UnityEngine.GameObject OwnedGroup;
		public UISprite OwnedGameBar;
		public UISprite OwnedUpgradesBar;

		public UnityEngine.GameObject UnlockableGroup;
		public UILabel UnlockableCoinValue;
		public UILabel UnlockableLevelValue;
		public UILabel UnlockableStarValue;

		public UnityEngine.GameObject Bonus;
		public UILabel BonusValue;

		public UnityEngine.GameObject SpecialOffer;
		public UILabel UnlockableCoinOff;
		public UILabel UnlockableStarOff;

		/// <summary>
		/// Set to None when the tile is cleared; EnableButton reads it.
		/// </summary>
		public byte CarType { get; private set; }
		public bool Unlockable { get; private set; }

		public void UpdateTile( ConfigCar car, SettingsCars carConfig, float carGameProgress )
		{
			if ( car == null )
			{
				CarType = (byte)AppRunner.CarType.None;
				Button.isEnabled = false;
				OwnedGroup.SetActive( false );
				UnlockableGroup.SetActive( false );
				ComingSoon.SetActive( false );
				Bonus.SetActive( false );
				Picked.SetActive( false );
				return;
			}

			CarType = car.Type;
			// True only when settings mark the car unlockable and not coming soon; the button is
			// enabled only then.
			Unlockable = carConfig != null && carConfig.Unlockable && !carConfig.ComingSoon;
			Picked.SetActive( CarType == Managers.Runner.Car );
			Button.isEnabled = Unlockable;

			CarImage.spriteName = car.AtlasName;
			CarImage.MakePixelPerfect();
			ComingSoon.SetActive( carConfig.ComingSoon );
			var tempPos = CarImage.transform.localPosition;
			tempPos.y = car.CarPickerVertPosition;
			CarImage.transform.localPosition = tempPos;

			BonusValue.text = "x" + carConfig.Multiplier;
			Bonus.SetActive( carConfig.Multiplier > 1 );

			var profileCar = Managers.Profiles.Player.UnlockedCars.FirstOrDefault( c => c.Type == car.Type );
			if ( profileCar != null )
			{
				OwnedGroup.SetActive( true );
				UnlockableGroup.SetActive( false );

				// Full progress fills 192 units, so 0.5 gives 96.
				OwnedGameBar.width = (int)( carGameProgress * 192 );
				// Upgrade level out of 18 maps to 96 units: level 9 gives 48.
				OwnedUpgradesBar.width = (int)( profileCar.UpgradeLevel * 1.0f / 18 * 96 );
			}
			else if ( Unlockable )
			{
				OwnedGroup.SetActive( false );
				UnlockableGroup.SetActive( true );

				UnlockableCoinValue.text = string.Empty + carConfig.Coins;
				UnlockableStarValue.text = string.Empty + carConfig.Stars;
				UnlockableLevelValue.text = string.Empty + carConfig.RequiredLevel;
				UnlockableCoinOff.text = string.Empty;
				UnlockableStarOff.text = string.Empty;

				var specialOffer = Managers.Runner.CarsSpecialOffers.FirstOrDefault( c => c.CarType == CarType );
				if ( specialOffer != null )
				{
					// A discount is shown only when the current price differs from the original.
					// The percent is truncated: 1000 down to 750 gives 25.
					if ( carConfig.Coins != specialOffer.OrgCoins )
					{
						var percent = (int)( ( specialOffer.OrgCoins - specialOffer.Coins ) * 100f / specialOffer.OrgCoins );
						UnlockableCoinValue.text = string.Format( "[00EE00]{0}[-]", carConfig.Coins );
						UnlockableCoinOff.text = string.Format( GameLocalization.Garage.CarPicker.PriceOff, percent );
						var pos = UnlockableCoinOff.transform.localPosition;
						// Puts the "off" label 10 units past the value label's width, measured
						// from the value label's x.
						pos.x = UnlockableCoinValue.transform.localPosition.x + UnlockableCoinValue.localSize.x + 10;
						UnlockableCoinOff.transform.localPosition = pos;
					}
					if ( carConfig.Stars != specialOffer.OrgStars )
					{
						var percent = (int)( ( specialOffer.OrgStars - specialOffer.Stars ) * 100f / specialOffer.OrgStars );
						UnlockableStarValue.text = string.Format( "[00EE00]{0}[-]", carConfig.Stars );
						UnlockableStarOff.text = string.Format( GameLocalization.Garage.CarPicker.PriceOff, percent );
						var pos = UnlockableStarOff.transform.localPosition;
						pos.x = UnlockableStarValue.transform.localPosition.x + UnlockableStarValue.localSize.x + 10;
						UnlockableStarOff.transform.localPosition = pos;
					}
				}

				SpecialOffer.SetActive( specialOffer != null );
			}
			else if ( !Unlockable )
			{
				OwnedGroup.SetActive( false );
				UnlockableGroup.SetActive( false );
			}
		}

		public void EnableButton( bool enabled )
		{
			// A request to enable still leaves locked or empty tiles disabled.
			Button.isEnabled = enabled && Unlockable && CarType != (byte)AppRunner.CarType.None;
		}
	}
}
