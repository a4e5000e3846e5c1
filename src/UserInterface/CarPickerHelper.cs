/*
 * Shows a paged grid of car tiles and lets the player swipe between pages or tap a car to pick it.
 * Show fills each tile from the cars marked Unlockable in settings and the player's summed level
 * progress. It also lays the pages out around the page that holds the current car, then runs the
 * base show and enables dragging. Initialize hooks the drag events: pages follow the finger while
 * dragging, and on release the drag distance or speed decides between changing page and snapping
 * back. _curPage is shared by Show, the drag handlers and MovePages, and page targets and dot
 * scales are computed from it.
 */
using System;
using System.Collections;
using System.Linq;
using Management;
using Profiles;
using UnityEngine;
using UserInterface.Dragging;

namespace UserInterface
{
	[RequireComponent( typeof( DragDetector ) )]
	public class CarPickerHelper : UserInterfaceHelper
	{
		/// <summary>
		/// Named by finger direction: PageLeft moves to the next page (the content slides left) and
		/// PageRight to the previous one. None snaps back to the current page, and Horizontal
		/// tracks the finger without tweening.
		/// </summary>
		enum SwipeType
		{
			None,
			Horizontal,
			PageLeft,
			PageRight
		}

		public Transform ScreenHolder;
		public GameObject TooltipTutorialShop;
		public GameObject TooltipTutorialCar;
		public Transform[] Pages;
		public Transform[] Dots;
		public CarPickerTile[] Tiles;

		DragDetector _drag;
		/// <summary>
		/// Index into Pages and Dots, six tiles per page.
		/// </summary>
		int _curPage;
		/// <summary>
		/// True between drag begin and end; OnDrag moves pages only while it is set.
		/// </summary>
		bool _dragged;
		/// <summary>
		/// Makes the buttons switch off once per drag and tells OnDragEnded to switch them back on.
		/// </summary>
		bool _tilesDisabled;
		float _dragStartTime;

		void Start()
		{
			_drag = GetComponent<DragDetector>();

			// Kept off until Show has finished making the screen visible.
			_drag.enabled = false;
			// Sorting by GameObject name lines Tiles[i] up with the i-th unlockable car whatever
			// the inspector order. Names compare as strings, so "Tile10" sorts before "Tile2".
			Tiles = Tiles.OrderBy( t => t.gameObject.name ).ToArray();
			InterfaceObject.SetActive( false );
			TooltipTutorialShop.SetActive( false );
			TooltipTutorialCar.SetActive( false );
		}

		public override IEnumerator Show( bool visible )
		{
			if ( !visible )
			{
				TooltipTutorialShop.SetActive( false );
				TooltipTutorialCar.SetActive( false );
			}
			if ( visible )
			{
				var availableCars = Managers.Runner.Config.Settings.Cars.Where( c => c.Unlockable ).ToList();
				for ( var i = 0; i < Tiles.Length; i++ )
				{
					// Tiles beyond the list of unlockable cars get null and are cleared by
					// UpdateTile.
					var carConfig = i < availableCars.Count ? availableCars[i] : null;
					if ( carConfig != null && carConfig.Type == Managers.Runner.Car )
					{
						// Six tiles per page: a selected car at index 8 opens page 1.
						_curPage = i / 6;
					}

					float progress = 0;
					ConfigCar car = null;
					if ( carConfig != null )
					{
						var carProgressPoints = Managers.Profiles.Player.Levels.Where( p => p.Car == carConfig.Type ).Sum( pp => pp.ProgressPoints );
						// Multiplying by 1.0f avoids integer division; 45 points out of 150 gives
						// 0.3.
						progress = carProgressPoints * 1.0f / AppRunner.TotalProgressPoints;
						// If no ConfigCar matches, car stays null and the tile is cleared even
						// though it has settings.
						car = Managers.Runner.Config.Cars.FirstOrDefault( c => c.Type == carConfig.Type );
					}

					Tiles[i].UpdateTile( car, carConfig, progress );
				}

				for ( var i = 0; i < Dots.Length; i++ )
				{
					Dots[i].localScale = new Vector3( i == _curPage ? 1.6f : 1.0f, i == _curPage ? 1.6f : 1.0f, 1.0f );
				}

				for ( var i = 0; i < Pages.Length; i++ )
				{
					// Each page is offset by its distance from the current page and truncated to
					// whole pixels, so the current page sits at x = 0.
					Pages[i].localPosition = new Vector3( (int)( ( i - _curPage ) * PixelPerfectWidth * WidthScale ), 0.0f, 0.0f );
				}

				// The car tooltip shows only once the shop tutorial is done, and never both at
				// once.
				if ( !Managers.Profiles.Player.TutorialShopDone )
				{
					StartCoroutine( ShowTooltip( TooltipTutorialShop ) );
				}
				else if ( !Managers.Profiles.Player.TutorialCarDone )
				{
					StartCoroutine( ShowTooltip( TooltipTutorialCar ) );
				}

			}

			yield return StartCoroutine( base.Show( visible ) );

			// Dragging turns on only after the base show finishes, so no swipe can start
			// mid-transition.
			_drag.enabled = visible;
		}

		protected override void Initialize()
		{
			_drag.OnDragBegan += ( touch, pos ) =>
				{
					_dragged = true;
					_dragStartTime = Time.time;
				};
			_drag.OnDrag += ( touch, pos ) =>
				{
					// Rubber band: dragging right on the first page or left on the last page, once
					// past its resting spot, moves the pages at 30% of the finger distance.
					if ( ( _curPage == 0 && pos.x > 0 && Pages[_curPage].position.x > 0 ) ||
						 ( _curPage + 1 == Pages.Length && pos.x < 0 && Pages[_curPage].position.x < 0 ) )
					{
						pos = new Vector2( pos.x * 0.3f, pos.y );
					}

					if ( touch.phase == TouchPhase.Moved && _dragged )
					{
						MovePages( SwipeType.Horizontal, pos.x );
					}

					// Past 40 units of horizontal drag the tile buttons are switched off, so
					// releasing the finger over a tile is not taken as a tap.
					if ( !_tilesDisabled && Mathf.Abs( pos.x ) > 40.0f )
					{
						_tilesDisabled = true;
						foreach ( var tile in Tiles )
						{
							tile.EnableButton( false );
						}
					}
				};
			_drag.OnDragEnded += ( touch, pos ) =>
				{
					// Speed in units per second: 200 units in 0.1 s gives 2000, which beats the
					// 1100 threshold and changes page even though the drag is short. Positive x
					// means a rightward drag, toward the previous page.
					var speed = pos.x / ( Time.time - _dragStartTime );
					if ( _curPage > 0 && ( pos.x >= Screen.width / 2 || speed > 1100.0f ) )
					{
						MovePages( SwipeType.PageRight, pos.x );
					}
					else if ( _curPage + 1 < Pages.Length && ( pos.x <= -Screen.width / 2 || speed < -1100.0f ) )
					{
						MovePages( SwipeType.PageLeft, pos.x );
					}
					else MovePages( SwipeType.None, pos.x );

					// Tile buttons disabled during the drag come back when it ends, wherever the
					// finger is released.
					if ( _tilesDisabled )
					{
						foreach ( var tile in Tiles )
						{
							tile.EnableButton( true );
						}
						_tilesDisabled = false;
					}

					_dragged = false;
					_dragStartTime = 0.0f;
				};
		}

		/// <summary>
		/// Page changes adjust _curPage before tweening, and the callers check the bounds first.
		/// None and both page changes tween each page to ScreenFixedWidth times its offset from
		/// _curPage, while Horizontal sets positions directly, shifted by posX.
		/// </summary>
		void MovePages( SwipeType swipe, float posX )
		{
			switch ( swipe )
			{
				case SwipeType.None:
					{
						for ( var i = 0; i < Pages.Length; i++ )
						{
							var tween = TweenPosition.Begin( Pages[i].gameObject, 0.3f,
															 new Vector3( ScreenFixedWidth * ( i - _curPage ), 0.0f, 0.0f ) );
							tween.method = UITweener.Method.EaseOut;
							tween.Play( true );
						}

						for ( var i = 0; i < Dots.Length; i++ )
						{
							var tween = TweenScale.Begin( Dots[i].gameObject, 0.5f,
														  new Vector3( i == _curPage ? 1.6f : 1.0f, i == _curPage ? 1.6f : 1.0f, 1.0f ) );
							tween.method = UITweener.Method.Linear;
							tween.Play( true );
						}
					}
					break;
				case SwipeType.Horizontal:
					{
						for ( var i = 0; i < Pages.Length; i++ )
						{
							Pages[i].localPosition = new Vector3( ScreenFixedWidth * ( i - _curPage ) + posX, 0.0f, 0.0f );
						}

						// Dot scales follow the drag only while the current page has moved left of
						// centre and the last page is still right of centre. Dots[i] reads
						// Pages[i], so there must not be more dots than pages.
						if ( Pages[_curPage].localPosition.x < 0 && Pages[Pages.Length - 1].localPosition.x > 0 )
						{
							for ( var i = 0; i < Dots.Length; i++ )
							{
								var p = Mathf.Abs( Pages[i].localPosition.x ) / ScreenFixedWidth;
								// A page p widths away gives its dot 1.6 - 0.6p, floored at 1:
								// half a page gives 1.3, and a full page or more gives 1.0.
								var s = Mathf.Max( 1.6f - 0.6f * p, 1.0f );
								Dots[i].localScale = new Vector3( s, s, 1.0f );
							}
						}
					}
					break;
				case SwipeType.PageLeft:
					{
						_curPage++;

						for ( var i = 0; i < Pages.Length; i++ )
						{
							var tween = TweenPosition.Begin( Pages[i].gameObject, 0.5f,
															 new Vector3( ScreenFixedWidth * ( i - _curPage ), 0.0f, 0.0f ) );
							tween.method = UITweener.Method.EaseOut;
							tween.Play( true );
						}

						for ( var i = 0; i < Dots.Length; i++ )
						{
							var tween = TweenScale.Begin( Dots[i].gameObject, 0.5f,
														  new Vector3( i == _curPage ? 1.6f : 1.0f, i == _curPage ? 1.6f : 1.0f, 1.0f ) );
							tween.method = UITweener.Method.Linear;
							tween.Play( true );
						}
					}
					break;
				case SwipeType.PageRight:
					{
						_curPage--;

						for ( var i = 0; i < Pages.Length; i++ )
						{
							var tween = TweenPosition.Begin( Pages[i].gameObject, 0.5f,
															 new Vector3( ScreenFixedWidth * ( i - _curPage ), 0.0f, 0.0f ) );
							tween.method = UITweener.Method.EaseOut;
							tween.Play( true );
						}

						for ( var i = 0; i < Dots.Length; i++ )
						{
							var tween = TweenScale.Begin( Dots[i].gameObject, 0.5f,
														  new Vector3( i == _curPage ? 1.6f : 1.0f, i == _curPage ? 1.6f : 1.0f, 1.0f ) );
							tween.method = UITweener.Method.Linear;
							tween.Play( true );
						}
					}
					break;
				default:
					throw new ArgumentOutOfRangeException( "swipe" );
			}
		}

		/// <summary>
		/// The clicked object must be a child of the CarPickerTile, because the car type is read
		/// from its parent.
		/// </summary>
		void TileOnClick( GameObject tile )
		{
			NGUITools.PlaySound( Managers.AppMenu.SoundClick );
			Managers.Runner.Car = tile.transform.parent.gameObject.GetComponent<CarPickerTile>().CarType;
			ShowScene( SceneType.Garage );
		}
	}
}
