/*
 * Hosts a ProgressBar inside an owner-drawn status bar panel: when the draw handler first runs, it
 * adds the bar to the parent's controls, and on each draw of this panel it moves the bar onto the
 * panel's bounds.
 */
namespace EvlaFen.Controls
{
	public partial class StatusBarProgressPanel : System.Windows.Forms.StatusBarPanel
	{		
		#region Fields
		private System.Windows.Forms.ProgressBar progressBar;
		/// <summary>
		/// Stays true after the first add, so the bar is added to the parent only once.
		/// </summary>
		private bool isAdded;
		#endregion

		#region Properties
		public System.Windows.Forms.ProgressBar ProgressBar
		{
			get { return this.progressBar; }
		}
		#endregion
		
		#region Constructors
		public StatusBarProgressPanel()
		{
			isAdded = false;
			progressBar = new System.Windows.Forms.ProgressBar();			
			base.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
		}
		#endregion
		#region Methods
	
		public void ParentDrawItemHandler(object sender
			, System.Windows.Forms.StatusBarDrawItemEventArgs sbdevent)
		{
			if(!isAdded)
			{
				//Add must be done when owner is set. First DrawEvent then appears to be
				//a good place.
				base.Parent.Controls.Add(progressBar);
				isAdded = true;
			}
			// Draw events for other panels leave the bar where it is.
			if(sbdevent.Panel==this)
			{
				progressBar.Bounds = sbdevent.Bounds;
			}
		}
		#endregion
	}
}
