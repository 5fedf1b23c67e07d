/*
 * Drives two storyboards inside a loaded animation content control: a root storyboard held in the
 * resources of a canvas named RootCanvas, and an inner storyboard found in the content of a named
 * clipping-layer canvas. No lookup happens until the control's Loaded event fires. TryStart then
 * walks the visual tree, starts and immediately pauses both storyboards, and replays any
 * AnimationState that was set earlier. The AnimationState setter maps "Start", "Stop", "Pause",
 * "Delivered" and "Complete" to begin or resume, stop, pause and seek calls that always act on
 * both storyboards together.
 */
using ElteNoPublic.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FensaRel.Obstetrics.BirthingAnimationSimMom
{
	class SimMomAnimationController
	{
		private Canvas			rootCanvas;
		private ContentControl	innerContent;

		private Canvas			    innerCanvas;
		private Storyboard			rootStoryboard;
		private Storyboard			innerStoryboard;
		private ContentControl		AnimationControl;
		private string				animationState;
        /// <summary>
        /// Name of the canvas whose first child hosts the inner animation; a non-empty constructor
        /// argument replaces it, as the SD variant does with "ClippingLayer9".
        /// </summary>
        private string              innerAnimationContainerName = "ClippingLayer8";


        public SimMomAnimationController(ContentControl animationControl, string overrideInnerAnimationContainerName = "")
        {
            if (overrideInnerAnimationContainerName != "")
            {
                innerAnimationContainerName = overrideInnerAnimationContainerName;
            }

            AnimationControl = animationControl;
            // Loaded can fire again when the control re-enters the visual tree, which is why the
            // handler checks AnimationLoaded first.
            AnimationControl.Loaded += AnimationControl_Loaded;
        }


		public bool	AnimationLoaded { get; set; }


		private void AnimationControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (AnimationLoaded)
			{
				return;
			}

			TryStart();
		}

		private void TryStart()
		{
            try
            {
                // The lookup runs only while no root storyboard has been found;
                // FetchInnerStoryboard depends on innerContent, which the root walk sets.
                if (rootStoryboard == null)
                {
                    FetchRootStoryboard(AnimationControl);
                    FetchInnerStoryboard(innerContent);
                }

                AnimationLoaded = true;

                // This will show the animation pretty early, awaiting it to start. Not nicest solution, but works
                StartAnimations();
                PauseAnimations();
                // For example, if "Start" was set before Loaded, the storyboards are begun and
                // paused, the setter then sees the root clock Paused rather than Stopped, and it
                // calls ResumeAnimations.
                if (animationState != null)
                    AnimationState = animationState;
            }
			catch (Exception ex)
			{
                // If the exception occurs before AnimationLoaded is set, the next Loaded event
                // tries again.
                Log.Info($"Error starting animation: {ex}");
            }
		}





		/// <summary>
		/// Recursive depth-first walk over every descendant; while no root storyboard is known,
		/// each child is treated as the root canvas and its children are scanned for the inner
		/// container.
		/// </summary>
		private void FetchRootStoryboard(DependencyObject rootObject)
		{
			int childCount = VisualTreeHelper.GetChildrenCount(rootObject);
			for (int i = 0; i < childCount; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(rootObject, i);
				if (rootStoryboard == null)
				{
					var RootCanvas = child as Canvas;
					rootCanvas = RootCanvas;

                    foreach (Canvas canvasItem in rootCanvas.Children)
                    {
                       if (canvasItem.Name == innerAnimationContainerName)
                        {
                            // The inner container's first child is taken as the content control
                            // that holds the inner animation.
                            innerContent = (ContentControl)canvasItem.Children[0];
                            break;
                        }
                    }

					// The storyboard comes only from a canvas named "RootCanvas", under the
					// resource key "RootStoryboard".
					if (RootCanvas?.Name == "RootCanvas")
					{
						rootStoryboard = RootCanvas.Resources["RootStoryboard"] as Storyboard;
					}
				}

				FetchRootStoryboard(child);
			}
		}


		/// <summary>
		/// Looks only at the immediate children of rootObject; innerCanvas is overwritten for each
		/// child until a storyboard is found.
		/// </summary>
		private void FetchInnerStoryboard(DependencyObject rootObject)
		{
			int childCount = VisualTreeHelper.GetChildrenCount(rootObject);
			for (int i = 0; i < childCount; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(rootObject, i);
				if (innerStoryboard == null)
				{
					var innerCanvasTest = child as Canvas;
                    innerCanvas = innerCanvasTest;

                    if (innerCanvasTest?.Name == "InnerCanvas")
                    {
                        innerStoryboard = innerCanvasTest.Resources["InnerStoryboard"] as Storyboard;
                    }
                    else
                    {
                        // When the canvas is not named "InnerCanvas", the storyboard is taken from
                        // the first BeginStoryboard action of the canvas's first EventTrigger.
                        BeginStoryboard trig = ((innerCanvasTest.Triggers[0] as EventTrigger).Actions[0] as BeginStoryboard);

                        innerStoryboard = trig.Storyboard;


                    }
				}
			}
		}





		public bool AnimationRunning { get; set; }

        public void StartAnimations()
		{
            // Passing true as isControllable is what lets the later Pause, Resume, Stop and Seek
            // calls act on these clocks through the same canvas.
            rootStoryboard.Begin(rootCanvas, true);
            innerStoryboard.Begin(innerCanvas, true);

            AnimationRunning = true;
		}

		public void StopAnimations()
		{
            rootStoryboard.Stop(rootCanvas);
            innerStoryboard.Stop(innerCanvas);

            AnimationRunning = false;
		}

		public void PauseAnimations()
		{
                rootStoryboard.Pause(rootCanvas);
                innerStoryboard.Pause(innerCanvas);

                AnimationRunning = false;

		}

		public void ResumeAnimations()
		{
				rootStoryboard.Resume(rootCanvas);
                innerStoryboard.Resume(innerCanvas);

                AnimationRunning = true;
		}

		public void ShowComplete()
		{
            rootStoryboard.Resume(rootCanvas);
            innerStoryboard.Resume(innerCanvas);

            // Resumes both storyboards, seeks both to 15.8 s from their begin time, and then
            // pauses them so that frame stays on screen.
            TimeSpan holdFrame = new TimeSpan(0, 0, 0, 15, 800);

            rootStoryboard.Seek(rootCanvas, holdFrame, TimeSeekOrigin.BeginTime);
            innerStoryboard.Seek(innerCanvas, holdFrame, TimeSeekOrigin.BeginTime);

            PauseAnimations();
        }



		public string AnimationState
		{
			get
			{
				return animationState;
			}
			set
			{
				animationState	= value;
				// The state is stored before loading and replayed when the animation loads.
				if (!AnimationLoaded)
					return;

				// Unknown values are stored but change nothing; "Delivered" and "Complete" behave
				// the same way.
				switch (animationState)
				{
					// Start resumes rather than begins, keeping the position set by the initial
					// start-and-pause; stopped storyboards begin again.
					case "Start":
						{
							// Only the root clock is checked, and the inner storyboard follows
							// whichever branch the root clock selects.
							if (rootStoryboard.GetCurrentState(rootCanvas) == ClockState.Stopped)
								StartAnimations();
							else
								ResumeAnimations();
						}
						break;
					case "Stop":
						{
							StopAnimations();
						}
						break;
					case "Pause":
						{
							PauseAnimations();
						}
						break;
					case "Delivered":
						{
							ShowComplete();
						}
						break;
                    case "Complete":
                        {
                            ShowComplete();
                        }
                        break;
                    default:
						{
							
						}
						break;
				}
			}
		}
	}
}
