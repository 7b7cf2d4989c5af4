/*
 * Tracks which layout from a fixed list of predefined divisions is selected and arranges the
 * camera video view models on a division surface into render pages to match it. A selection enters
 * through the constructor, ChangeDivision, SetDivision or MaximizePane. Each sets the current
 * division and then runs UpdateDivision, which resizes the surface's camera and render lists,
 * clamps SelectedPage and calls PopulatePages to fill each page with its cameras. The current
 * division, the maximized pane index and a one-shot changingDivisions flag are shared state read
 * by the page-building steps, so the current division must be set before UpdateDivision runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WinSpotMonitor.Interfaces;
using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    public class DivisionManager : ViewModelBase, IDivisionManager
    {
        /// <summary>
        /// Taken from a new DivisionsModel and searched by value or index. Index 0 is the layout
        /// MaximizePane switches to, and index 1 is the fallback whenever no match is found.
        /// </summary>
        private readonly ObservableCollection<DivisionItemViewModel> defaultDivisions = new DivisionsModel().defaultDivisions;
        private readonly IDivisionSurface divisionSurface;
        private DivisionItemViewModel currentDivisionItemViewModel;
        private bool isPopulating;
        /// <summary>
        /// -1 means no pane is maximized. A non-negative value is the pane index that
        /// UpdateDivision uses as SelectedPage.
        /// </summary>
        private int maximizedPaneIdx;
        /// <summary>
        /// One-shot flag that DivisionChanged consumes to force one repopulation even when the
        /// camera counts already match.
        /// </summary>
        private bool changingDivisions = false;

        public DivisionManager(Division selectedDivision, IDivisionSurface divisionSurface)
        {
            this.divisionSurface = divisionSurface;

            currentDivisionItemViewModel = null;
            if (selectedDivision != null)
            {
                //find the static that's set in xaml
                currentDivisionItemViewModel = defaultDivisions.FirstOrDefault(lo => lo.Columns == selectedDivision.Columns &&
                    lo.Rows == selectedDivision.Rows && lo.Division.NumPanes == selectedDivision.NumPanes);
            }

            //if we didn't find it then use default or 2 x 2
            if (currentDivisionItemViewModel == null)
            {
                // Reached when no division was given or none matched on columns, rows and pane
                // count together.
                currentDivisionItemViewModel = defaultDivisions[1];
            }

            maximizedPaneIdx = -1;
            changingDivisions = false;
        }

        /// <summary>
        /// List of divisions on the division list control within a video window
        /// </summary>
        public ObservableCollection<DivisionItemViewModel> DefaultDivisions
        {
            get { return defaultDivisions; }
        }

        /// <summary>
        /// Division that's currently selected.
        /// </summary>
        public DivisionItemViewModel CurrentDivisionItemViewModel
        {
            get { return currentDivisionItemViewModel; }
        }

        public int MaximizedPaneIdx
        {
            get { return maximizedPaneIdx; }
        }

        /// <summary>
        /// Division that was selected to the selected,
        /// Allow for video list to go back to previously selected division.
        /// </summary>
        public DivisionItemViewModel PreviousDivisionItemViewModel { get; set; }

        /// <summary>
        /// index of the page to show when going back or toggling between render and split screen
        ///  Or showing a recording so that you go right back to same video from which a recording was taken.
        /// </summary>
        public int SelectedPage { get; set; }

        public void ChangeDivision(DivisionItemViewModel newDivision)
        {
            // A null division, or the one already current, is ignored, so reselecting the same
            // layout triggers no update.
            if (newDivision != null && newDivision != currentDivisionItemViewModel)
            {
                if (currentDivisionItemViewModel != null)
                {
                    // Rescales the page so the cameras shown stay close to the ones shown before.
                    // For example, going from page 5 of a 1-pane layout to a 4-pane layout gives 1
                    // * 5 / 4 = 1 by integer division, and page 1 holds cameras 4-7, which
                    // includes camera 5.
                    SelectedPage = currentDivisionItemViewModel.Division.NumPanes * SelectedPage / newDivision.Division.NumPanes;
                }
                else
                {
                    SelectedPage = 0;
                }

                if (currentDivisionItemViewModel != null)
                {
                    // A differing row count or name sets the one-shot flag; a difference in
                    // columns alone does not.
                    if (currentDivisionItemViewModel.Rows != newDivision.Rows
                        || currentDivisionItemViewModel.Name != newDivision.Name)
                    {
                        changingDivisions = true;
                    }
                }

                currentDivisionItemViewModel = newDivision;
                // Unlike SetSelectedLayout, this path leaves maximizedPaneIdx alone, so an index
                // set by MaximizePane reaches UpdateDivision.
                UpdateDivision();
            }
        }

        /// <summary>
        /// Change the division named divisionName
        /// </summary>
        /// <param name="divsionName"></param>
        public void ChangeDivision(string divsionName)
        {
            // Scans DefaultDivisions for a case-sensitive name match. If nothing matches, the last
            // entry is chosen once the scan reaches it.
            DivisionItemViewModel selectedLayout = null;
            int count = 0;
            while (selectedLayout == null)
            {
                DivisionItemViewModel item = defaultDivisions[count];
                if (divsionName == item.Name) 
                {
                    selectedLayout = item;
                }
                else if (count+1 == DefaultDivisions.Count)
                {
                    selectedLayout = DefaultDivisions[count];
                }
                count++;
            }

            // SetSelectedLayout applies the layout even if it is already current and clears any
            // maximized pane.
            SetSelectedLayout(selectedLayout);
        }

        /// <summary>
        /// Set the division.
        /// </summary>
        /// <param name="selectedDivision"></param>
        public void SetDivision(Division selectedDivision)
        {
            DivisionItemViewModel selectedLayout = null;
            if (selectedDivision != null)
            {
                //find the static that's set in xaml
                selectedLayout = defaultDivisions.FirstOrDefault(lo => lo.Columns == selectedDivision.Columns &&
                    lo.Rows == selectedDivision.Rows && lo.Division.NumPanes == selectedDivision.NumPanes);
            }

            //if we didn't find it then use default or 2 x 2
            if (selectedLayout == null)
            {
                selectedLayout = defaultDivisions[1];
            }

            // Matching and fallback follow the constructor's rules, but the update runs
            // immediately.
            SetSelectedLayout(selectedLayout);
        }

        public void RemoveAllCameras()
        {          
            // Removes from the end of each list so every index passed stays valid while the list
            // shrinks. Camera videos are emptied before render pages.
            while (divisionSurface.CameraVideos.Count > 0)
            {
                divisionSurface.RemoveCameraVideoViewModel(divisionSurface.CameraVideos.Count - 1);
            }

            while (divisionSurface.RenderVideoViewModels.Count > 0)
            {
                divisionSurface.RemoveRenderVideoViewModel(divisionSurface.RenderVideoViewModels.Count - 1);
            }
        }

        #region Methods

        public void MaximizePane(int idx)
        {
            // Negative indices are ignored. The switch goes through ChangeDivision, so it updates
            // nothing if the index-0 division is already current.
            if (idx > -1)
            {
                maximizedPaneIdx = idx;
                ChangeDivision(defaultDivisions[0]);
            }
        }

        /// <summary>
        /// Called to update divisions when loading layout or when someone
        /// selects a divison from the list.
        /// </summary>
        public void UpdateDivision(bool adjustBasedOnLiveCameras = true)
        {
            // Any multi-pane layout cancels maximization, so a maximized index survives only with
            // a single-pane division.
            if (currentDivisionItemViewModel.Division.NumPanes > 1)
            {
                maximizedPaneIdx = -1;
            }

            //Update the render and camera video lists to reflect the new division.
            UpdateVideoLists(adjustBasedOnLiveCameras);

            // Keeps the page inside the rebuilt render list; for example, with one render page,
            // any SelectedPage of 1 or more falls back to 0.
            if (SelectedPage >= divisionSurface.RenderVideoViewModels.Count)
            {
                SelectedPage = 0;
            }

            //when we are maximized, show only show the pane that is selected.
            if (maximizedPaneIdx > -1)
            {
                // Applied after the clamp, so the maximized pane index takes precedence over it.
                SelectedPage = maximizedPaneIdx;
            }

            PopulatePages();
        }

        private void SetSelectedLayout(DivisionItemViewModel newDivision)
        {
            // Shared by ChangeDivision(string) and SetDivision; it clears maximization before
            // updating.
            currentDivisionItemViewModel = newDivision;
            maximizedPaneIdx = -1;
            UpdateDivision();
        }

        /// <summary>
        /// Determine how many pages we need for the current video layout
        /// </summary>
        private int GetPageCount(IList<ICameraVideoViewModel> cameras, bool adjustBasedOnLiveCameras)
        {
            // Counts the camera slots needed and rounds up to whole pages of NumPanes. For
            // example, if the last camera with video is at index 9, that gives 10 slots; in a
            // 4-pane layout that is two full pages plus a partial one, so 3.
            int pageCount = 1;

            if (adjustBasedOnLiveCameras)
            {
                //first let's find out which camera is the last live camera
                for (int camVidx = cameras.Count - 1; camVidx > -1; camVidx--)
                {
                    if (cameras[camVidx].HasVideo)
                    {
                        pageCount = camVidx + 1;
                        break;
                    }
                }

                //now let's make sure we have enough pages to hold the maximized pane
                pageCount = Math.Max(pageCount, maximizedPaneIdx + 1);
            }
            else
            {
                // Without the live-camera adjustment every camera needs a slot, with a minimum of
                // one.
                pageCount = Math.Max(cameras.Count, pageCount);
            }

            //now let's set the page count based on this page count
            int rem = pageCount % currentDivisionItemViewModel.Division.NumPanes;
            int remPg;
            if (rem == 0)
                remPg = 0;
            else
                remPg = 1;
            return remPg + pageCount / currentDivisionItemViewModel.Division.NumPanes;
        }

        /// <summary>
        /// Add the cameravideos to the page
        /// </summary>
        private void PopulatePages()
        {
            //For perforamnce here first check to see if the pages have changed before calling populate.
            if (!isPopulating && DivisionChanged())
            {
                // Prevents re-entry while pages are rebuilt. The finally block clears the flag
                // even if a page call throws.
                isPopulating = true;
                try
                {
                    for (int pageCount = 0; pageCount < divisionSurface.RenderVideoViewModels.Count; pageCount++)
                    {
                        divisionSurface.RenderVideoViewModels[pageCount].Clear();

                        // Page p takes cameras from p * NumPanes up to, but not including, (p + 1)
                        // * NumPanes; for example, page 1 of a 4-pane layout takes cameras 4-7.
                        // Indices past the end of CameraVideos are skipped.
                        int start = pageCount * currentDivisionItemViewModel.Division.NumPanes;
                        int end = (pageCount + 1) * currentDivisionItemViewModel.Division.NumPanes;
                        for (int i = start; i < end; i++)
                        {
                            if (i < divisionSurface.CameraVideos.Count)
                            {
                                divisionSurface.RenderVideoViewModels[pageCount].Add(divisionSurface.CameraVideos[i]);
                            }
                        }

                        // The page gets the layout after its cameras are added.
                        divisionSurface.RenderVideoViewModels[pageCount].ChangeDivision(currentDivisionItemViewModel);

                        divisionSurface.RenderVideoViewModels[pageCount].Hide();
                    }
                }
                finally
                {
                    isPopulating = false;
                }
            }
        }

        /// <summary>
        /// Check the RenderVideoModels to see if they have changed.
        /// </summary>
        /// <returns></returns>
        private bool DivisionChanged()
        {
            // A maximized pane always forces repopulation. Because this check comes first,
            // changingDivisions stays set while a pane is maximized.
            if (maximizedPaneIdx > -1)
                return true;

            bool changed = false;

            if (changingDivisions)
            {
                changingDivisions = false;
                return true;
            }

            int count = 0;
            for (int i = 0; i < divisionSurface.RenderVideoViewModels.Count; i++)
            {
                if (divisionSurface.RenderVideoViewModels[i].CameraVideos != null &&
                    divisionSurface.RenderVideoViewModels[i].CameraVideos.Count > 0)
                {
                    count += divisionSurface.RenderVideoViewModels[i].CameraVideos.Count;
                }

                // The running total is compared with the surface's camera count after each page,
                // and any mismatch marks a change.
                if (count != divisionSurface.CameraVideos.Count)
                {
                    changed = true;
                }
            }

            return changed;
        }

        private void UpdateVideoLists(bool adjustBasedOnLiveCameras)
        {
            int pageCount = 0;           
            pageCount = 1;

            //now add cameras here
            int totalCameraCount = pageCount * currentDivisionItemViewModel.Division.NumPanes;
            // Makes the surface hold exactly NumPanes camera videos on one page. For example,
            // going from a 9-pane to a 4-pane layout removes index 4 five times, each removal
            // shifting the next camera into that slot.
            while (divisionSurface.CameraVideos.Count < totalCameraCount)
            {
                divisionSurface.AddCameraVideoViewModel();
            } 

            while (divisionSurface.CameraVideos.Count > totalCameraCount)
            {
                divisionSurface.RemoveCameraVideoViewModel(totalCameraCount);                
            } 

            while (divisionSurface.RenderVideoViewModels.Count  < pageCount)
            {
                divisionSurface.AddRenderVideoViewModel();
            }

            while (divisionSurface.RenderVideoViewModels.Count > pageCount)
            {
                // Surplus render pages are removed at index pageCount until only the first page
                // remains.
                divisionSurface.RemoveRenderVideoViewModel(pageCount);   
            }
        }
        #endregion
    }
}
