/*
 * Adapts a Visual Studio editor CompletionSet and its ICompletionSession to the index-based
 * IVsCompletionSet COM interface, so callers can read item text, descriptions, glyphs, the span
 * being completed and the best match from the editor's set. Init must succeed first; before that,
 * or after Dismiss, the set is null and the queries report zero items or a failure code. Icons of
 * Completion3 items are rendered once per moniker to 16x16 WinForms bitmaps through
 * IVsImageService2 and appended to an ImageList shared by every instance, so glyph indices from
 * GetDisplayText always point into the handle given by GetImageList. OnCommit records the chosen
 * item as the selection and asks the session to commit, and Dismiss closes the session and drops
 * both references.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DradaVia.VisualAssist.WTCompletion
{
    public sealed class VaProxyCompletionSet14 : IVaProxyCompletionSet, IVsCompletionSet
    {
        /// <summary>
        /// Static, so it only grows and is shared by all instances; index 0 is whichever bitmap was
        /// added first.
        /// </summary>
        static private readonly ImageList _imageList = new ImageList();
        /// <summary>
        /// Maps each rendered moniker to its index in _imageList, so a moniker is rendered at most
        /// once for all instances.
        /// </summary>
        static private readonly Dictionary<ImageMoniker, int> _imageDict = new Dictionary<ImageMoniker, int>();

        public VaProxyCompletionSet14()
        {
        }

        #region IVaProxyCompletionSet

        /// <summary>
        /// Returns false and leaves the state unchanged if any argument is null or the provider has
        /// no SVsImageService implementing IVsImageService2.
        /// </summary>
        public bool Init(IServiceProvider serviceProvider, ICompletionSession completionSession, CompletionSet baseSet)
        {
            if ((null == serviceProvider) ||
                (null == completionSession) ||
                (null == baseSet))
            {
                return false;
            }

            var imageService = serviceProvider.GetService(typeof(SVsImageService)) as IVsImageService2;
            if (null == imageService)
            {
                return false;
            }

            this._session = completionSession;
            this._completionSet = baseSet;
            this._imageService = imageService;

            return true;
        }

        #endregion

        #region IVsCompletionSet

        public uint GetFlags()
        {
            return (uint)UpdateCompletionFlags.CSF_CUSTOMCOMMIT;
        }

        public int GetCount()
        {
            // Zero before Init or after Dismiss.
            return (null == this._completionSet) ? 0 : this._completionSet.Completions.Count;
        }

        /// <summary>
        /// piGlyph needs at least one element; an out-of-range index or missing set yields E_FAIL
        /// with empty text and glyph 0.
        /// </summary>
        public int GetDisplayText(int iIndex, out string ppszText, int[] piGlyph)
        {
            if (null != this._completionSet && iIndex >= 0 && iIndex < this._completionSet.Completions.Count)
            {
                var completion = this._completionSet.Completions[iIndex];
                ppszText = completion.DisplayText;

                // Glyph 0 is the fallback when no icon is cached or rendered.
                var imageIndex = 0;
                try
                {
                    // On a cache hit, TryGetValue sets imageIndex to the stored index; on a miss
                    // it sets it to 0, so a render that yields no bitmap still leaves glyph 0.
                    if (completion is Completion3 completion3 &&
                        !_imageDict.TryGetValue(completion3.IconMoniker, out imageIndex) &&
                        null != this._imageService)
                    {
                        // Requests a 16x16 logical bitmap at the current logical DPI in WinForms
                        // format, so get_Data can return a Bitmap the ImageList can hold.
                        var attribs = new ImageAttributes
                        {
                            Dpi = (int)DpiHelper.LogicalDpiX,
                            Format = (uint)_UIDataFormat.DF_WinForms,
                            ImageType = (uint)_UIImageType.IT_Bitmap,
                            LogicalHeight = 16,
                            LogicalWidth = 16,
                            StructSize = Marshal.SizeOf(typeof(ImageAttributes)),
                            Flags = (uint)_ImageAttributesFlags.IAF_RequiredFlags,
                        };

                        var uiObject = this._imageService.GetImage(completion3.IconMoniker, attribs);
                        if (null != uiObject)
                        {
                            uiObject.get_Data(out var data);
                            if (data is Bitmap bitmap)
                            {
                                // The new index is the count before Add; with 3 images already
                                // listed, this one gets index 3.
                                imageIndex = _imageList.Images.Count;
                                _imageList.Images.Add(bitmap);
                                _imageDict[completion3.IconMoniker] = imageIndex;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Any exception while rendering is swallowed and the index from the lookup is
                // kept.
                piGlyph[0] = imageIndex;

                return VSConstants.S_OK;
            }

            ppszText = "";
            piGlyph[0] = 0;
            return VSConstants.E_FAIL;
        }

        /// <summary>
        /// The handle belongs to the static list, so indices handed out earlier by any instance
        /// stay valid in it.
        /// </summary>
        public int GetImageList(out IntPtr phImages)
        {
            phImages = _imageList.Handle;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// E_INVALIDARG for an index outside the list or when there is no set.
        /// </summary>
        public int GetDescriptionText(int iIndex, out string pbstrDescription)
        {
            if (null != this._completionSet && iIndex >= 0 && iIndex < this._completionSet.Completions.Count)
            {
                pbstrDescription = this._completionSet.Completions[iIndex].Description;
                return VSConstants.S_OK;
            }

            pbstrDescription = "";
            return VSConstants.E_INVALIDARG;
        }

        /// <summary>
        /// Turns the tracking span into a line number and columns measured from the start of the
        /// span's first line; a span from position 105 to 110 on a line starting at 100 gives
        /// columns 5 and 10.
        /// </summary>
        public int GetInitialExtent(out int piLine, out int piStartCol, out int piEndCol)
        {
            if (null != this._completionSet)
            {
                var trackingSpan = this._completionSet.ApplicableTo;
                var snapBuffer = trackingSpan.TextBuffer;
                var snapCurrent = snapBuffer.CurrentSnapshot;
                var startPoint = this._completionSet.ApplicableTo.GetStartPoint(snapCurrent);
                var endPoint = this._completionSet.ApplicableTo.GetEndPoint(snapCurrent);
                var snapLine = snapCurrent.GetLineFromPosition(startPoint.Position);
                piLine = snapLine.LineNumber;
                piStartCol = startPoint - snapLine.Extent.Start;
                piEndCol = endPoint - snapLine.Extent.Start;
                return VSConstants.S_OK;
            }

            piLine = 0;
            piStartCol = 0;
            piEndCol = 0;
            return VSConstants.E_FAIL;
        }

        /// <summary>
        /// Lets the set choose its own best match, then reports its index and flags.
        /// </summary>
        public int GetBestMatch(string pszSoFar, int iLength, out int piIndex, out uint pdwFlags)
        {
            if (null != this._completionSet)
            {
                this._completionSet.SelectBestMatch();

                // IndexOf gives -1 when the selected completion is not in the list.
                piIndex = this._completionSet.Completions.IndexOf(this._completionSet.SelectionStatus.Completion);
                pdwFlags = 0U;

                // Both flags can be set together, giving GBM_SELECT | GBM_UNIQUE.
                if (this._completionSet.SelectionStatus.IsSelected)
                {
                    pdwFlags |= (uint)UpdateCompletionFlags.GBM_SELECT;
                }

                if (this._completionSet.SelectionStatus.IsUnique)
                {
                    pdwFlags |= (uint)UpdateCompletionFlags.GBM_UNIQUE;
                }

                return VSConstants.S_OK;
            }

            piIndex = 0;
            pdwFlags = 0U;
            return VSConstants.E_FAIL;
        }

        /// <summary>
        /// The returned word is always empty; the text is inserted by the session's Commit.
        /// </summary>
        public int OnCommit(string pszSoFar, int iIndex, int fSelected, ushort cCommit, out string pbstrCompleteWord)
        {
            if (null != this._completionSet && iIndex >= 0 && iIndex < this._completionSet.Completions.Count)
            {
                var completion = this._completionSet.Completions[iIndex];
                pbstrCompleteWord = "";

                // The selection must be set first, because the session commits the set's current
                // selection.
                this._completionSet.SelectionStatus = new CompletionSelectionStatus(completion, fSelected != 0, true);

                // _session is non-null here, since Init sets it together with _completionSet and
                // Dismiss clears both.
                this._session.Commit();

                return VSConstants.S_OK;
            }

            pbstrCompleteWord = "";
            return VSConstants.E_INVALIDARG;
        }

        /// <summary>
        /// After the first call the session is null, so later calls only clear the set; queries
        /// then fail until Init runs again.
        /// </summary>
        public void Dismiss()
        {
            if (null != this._session)
            {
                this._session.Dismiss();
                this._session = null;
            }

            this._completionSet = null;
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Null means Init has not succeeded or Dismiss has run.
        /// </summary>
        private CompletionSet _completionSet = null;
        private ICompletionSession _session = null;
        private IVsImageService2 _imageService = null;

        #endregion
    }
}
