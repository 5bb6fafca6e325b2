/*
 * Shows a row of page icons and tracks the current page, which the previous/next buttons or the
 * previous/next page input actions change. Setting CurrentPage lowers and greys the old icon,
 * raises and whitens the new one, and raises OnPageChanged. It then hides the input glyph for any
 * direction that has no further page.
 */
namespace MelbeTiaGames.Sparklite.UI
{
	using DG.Tweening;
	using MelbeTiaGames.Tools;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	public class PaginationView : UIWidget
	{
		public class PaginationViewEvent : UnityEvent<int>
		{
		}

		[SerializeField, NotNull]
		private Button prevPageButton;

		[SerializeField, NotNull]
		private Button nextPageButton;

		[SerializeField, NotNull]
		private CanvasGroup[] pageIcons;

		[SerializeField, NotNull]
		private RewiredActionGlyphView previousPageGlyph;
		[SerializeField, NotNull]
		private RewiredActionGlyphView nextPageGlyph;

		[SerializeField, NotNull, Header("Active and Inactive Sprite for Pagination (Hacky)")]
		private Sprite inactivePaginationFrameIcon;
		[SerializeField, NotNull]
		private Sprite activePaginationFrameIcon;

		public PaginationView.PaginationViewEvent OnPageChanged = new PaginationView.PaginationViewEvent();
		/// <summary>
		/// -1 means no page has been chosen yet, so the first assignment only selects an icon.
		/// </summary>
		private int currentPage = -1;

		public int CurrentPage
		{
			get
			{
				return this.currentPage;
			}

			set
			{
				// Reassigning the current page does nothing, so OnPageChanged fires only on real
				// changes.
				if (this.currentPage != value)
				{
					// Deselect the old one
					if(this.currentPage >= 0 && this.currentPage < this.pageIcons.Length)
					{
						this.AnimateDeselectIcon(this.pageIcons[this.currentPage]);
					}

					this.currentPage = value;

					// Select the new current page icon
					this.AnimateSelectIcon(this.pageIcons[this.currentPage]);

					this.OnPageChanged.Invoke(value);

					this.RefreshNextAndPreviouHotkeyIcons();
				}
			}
		}

		public bool IsOnLastPage
		{
			get
			{
				return this.CurrentPage == this.pageIcons.Length - 1;
			}
		}

		public bool IsOnFirstPage
		{
			get
			{
				return this.CurrentPage == 0;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			this.nextPageButton.onClick.AddListener(this.GoToNextPage);
			this.prevPageButton.onClick.AddListener(this.GoToPrevPage);
		}

		private void Update()
		{
			// Previous is checked first, so if both actions fire in one frame, only the previous
			// page is taken.
			if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_PreviousPage))
			{
				this.GoToPrevPage();
			}
			else if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_NextPage))
			{
				this.GoToNextPage();
			}
		}

		private void GoToNextPage()
		{
			if(this.IsOnLastPage)
			{
				return;
			}

			// From the initial -1, this moves to page 0.
			this.CurrentPage++;
		}

		private void GoToPrevPage()
		{
			// The extra check keeps a view with no page chosen (-1) from stepping to -2.
			if(this.IsOnFirstPage || this.CurrentPage < 0)
			{
				return;
			}
			
			this.CurrentPage--;
		}

		private void RefreshNextAndPreviouHotkeyIcons()
		{
			this.nextPageGlyph.GlyphImage.enabled = !this.IsOnLastPage;
			this.previousPageGlyph.GlyphImage.enabled = !this.IsOnFirstPage;
		}

		private void AnimateDeselectIcon(CanvasGroup icon)
		{
			var rectTransform = icon.transform as RectTransform;
			icon.GetComponent<Image>().sprite = this.inactivePaginationFrameIcon;
			var pageIconTransform = icon.transform.Find("PaginationIcon");
			if (pageIconTransform != null)
			{
				pageIconTransform.GetComponent<Image>().DOColor(Color.grey, this.TransitionTime).SetUpdate(true);
			}
			// Inactive icons sit at y = -25 and the active one at y = -20, so the current page is
			// raised by 5 units. The tweens run on unscaled time.
			rectTransform.DOAnchorPosY(-25, this.TransitionTime).SetUpdate(true);
		}

		private void AnimateSelectIcon(CanvasGroup icon)
		{
			var rectTransform = icon.transform as RectTransform;
			icon.GetComponent<Image>().sprite = this.activePaginationFrameIcon;
			var pageIconTransform = icon.transform.Find("PaginationIcon");
			if (pageIconTransform != null)
			{
				pageIconTransform.GetComponent<Image>().DOColor(Color.white, this.TransitionTime).SetUpdate(true);
			}
			rectTransform.DOAnchorPosY(-20, this.TransitionTime).SetUpdate(true);
		}
	}
}
