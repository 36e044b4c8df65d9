using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrineLia.Common.Const;
using BrineLia.Common.ExtendedResult;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Signing.Wacom.Helpers;
using BrineLia.Workflow.WorkflowManager;
using log4net;
using Newtonsoft.Json;

namespace BrineLia.Signing.Wacom
{
	/// <summary>
	/// Wraps IWacomPadHandler so each pad operation retries once after reconfiguring when the pad
	/// reports it is not configured. It also turns pad callbacks into workflow events and, when
	/// needed, mirrors strokes in an on-screen form.
	/// </summary>
	public class WacomSigner : IWacomSigner
	{
		#region Constructors

		public WacomSigner(IWacomPadHandler wacomPadHandler, IWorkflowManager workflowManager, ISignForm signForm, string errorWfEventId)
		{
			_workflowManager = workflowManager;
			_wacomPadHandler = wacomPadHandler;
			_signForm = signForm;
			_signingProgressDelegate = SigningProgressHandler;
			_errorWfEventId = errorWfEventId;
			_logger = LogManager.GetLogger(GetType());
		}

		#endregion

		#region Properties

		public Bitmap DefaultPadIdleImage { get; private set; }

		/// <summary>
		/// SigningInit data specifying details of the current signing process - it is set by StartSigning and ShowSlide calls.
		/// </summary>
		public SigningInit SigningInitData { get; private set; }

		public PadConfiguration PadConfiguration
		{
			get { return _bioPadRemoteConfiguration; }
		}

		#endregion

		#region Public API

		/// <summary>
		/// Set default "idle" state image for the pad.
		/// Call this method later on if you need to change it.
		/// </summary>
		/// <param name="idleImage"></param>
		public void SetDefaultPadIdleImage(Bitmap idleImage)
		{
			DefaultPadIdleImage = idleImage;
		}

		/// <summary>
		/// Max thickness of a pen in signature.
		/// </summary>
		public float MaxPenThickness { get; set; }

		/// <summary>
		/// Max pressure level used on pad.
		/// </summary>
		public int MaxPressureLevel { get; set; }

		/// <summary>
		/// Starts to sign and displays provided message and image on a pad. Inputs signature into the app and can be showned in a signing form simultaneously if enabled.
		/// </summary>
		/// <param name="signingInitData">All necessary data to show</param>
		/// <returns>WacomResult with data describing result of the operation (e.g. error occured while signing etc)</returns>
		public IDataResult<WacomResult> StartSigning(SigningInit signingInitData)
		{
			var result = new DataResult<WacomResult>();

			// This is kept for the callbacks. Progress events, fake button presses and error
			// events all read EntityId and FakeMode from it.
			SigningInitData = signingInitData;

			// A fresh list for each signing, so strokes from an earlier signing are never rendered
			// again.
			_capturedSignaturePoints = new List<SignaturePoint>();

			if (signingInitData.PadInfo == null)
			{
				var getPadInfo = GetPadInfo();
				if (getPadInfo.HasViolations)
				{
					result.MergeViolations( getPadInfo );
					return result;
				}

				// The fetched info is written back into the caller's object, so later uses of the
				// same SigningInit skip this lookup.
				signingInitData.PadInfo = getPadInfo.Data;
			}
			_currentPadInfo = signingInitData.PadInfo;

			if (!signingInitData.FakeMode)
			{
				var startSigning = _wacomPadHandler.StartSigning(signingInitData, _signingProgressDelegate);
				if (startSigning.HasViolations)
				{
					// "err_not_configured" is the only error that triggers a retry: the pad is
					// configured with the last stored configuration and the call is repeated once.
					// Any other error, or a second failure, is returned as is; an exception in the
					// handler gives no Data.
					if (startSigning.Data?.ErrCode == "err_not_configured")
					{
						// This passes the stored configuration back in, so Configure rewrites
						// _bioPadRemoteConfiguration with its own value. If no configuration was
						// ever set, null is sent to the handler.
						var configureResult = Configure(_bioPadRemoteConfiguration);
						if (configureResult.HasViolations)
						{
							result.MergeViolations( configureResult );
							return result;
						}

						startSigning = _wacomPadHandler.StartSigning(signingInitData, _signingProgressDelegate);
						if (startSigning.HasViolations)
						{
							result.MergeViolations( startSigning );
							return result;
						}
					}
					else
					{
						result.MergeViolations( startSigning );
						return result;
					}
				}
			}

			// An explicit ShowRenderWnd wins; when it is null, the on-screen form is shown only if
			// the pad reports it has no render window of its own.
			_outputRenderingRequired = signingInitData.ShowRenderWnd ?? !signingInitData.PadInfo.RenderWnd;

			if (_outputRenderingRequired)
			{
				var signpadImage = SigningInitData.Picture.Clone() as Bitmap;
				Bitmap signingFormInfoImage = null;
				if (SigningInitData.SigningFormInfo != null)
				{
					signingFormInfoImage = SigningInitData.SigningFormInfo.Clone() as Bitmap;
				}

				// Used when the pad does not report a MaxPressure; a reported value always
				// overrides it.
				var maxPressure = Drawing.PressureLevels;
				if (signingInitData.PadInfo.MaxPressure != null)
				{
					maxPressure = signingInitData.PadInfo.MaxPressure.Value;
				}

				// The form runs on its own STA thread so its message loop does not block the
				// caller. The images are cloned first so the form never shares a Bitmap with
				// SigningInitData, which the caller or a later ShowSlide may replace.
				var displayThread = new Thread(() => _signForm.StartSigning(signpadImage, 
					SigningInitData.Buttons, 
					0.5f, 
					maxPressure,
					PressButton,
					signingFormInfoImage,
					SigningInitData.MessageToDisplay));

				displayThread.SetApartmentState(ApartmentState.STA);
				displayThread.Start();
			}

			return result;
		}

		/// <summary>
		/// Displays the provided images in a slide on a pad
		/// </summary>
		/// <param name="signingInitData">Images to show</param>
		/// <returns>WacomResult with data describing result of the operation (e.g. error occured while sliding etc)</returns>
		public IDataResult<WacomResult> ShowSlide(SigningInit signingInitData)
		{
			var result = new DataResult<WacomResult>();

			SigningInitData = signingInitData;

			var slideResult = _wacomPadHandler.ShowSlide(signingInitData, _signingProgressDelegate);
			if (slideResult.HasViolations)
			{
				if (slideResult.Data?.ErrCode == "err_not_configured")
				{
					var configureResult = Configure(_bioPadRemoteConfiguration);
					if (configureResult.HasViolations)
					{
						result.MergeViolations( configureResult );
						return result;
					}

					slideResult = _wacomPadHandler.ShowSlide(signingInitData, _signingProgressDelegate);
					if (slideResult.HasViolations)
					{
						result.MergeViolations( slideResult );
						return result;
					}
				}
				else
				{
					result.MergeViolations( slideResult );
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// Displays the provided image as is
		/// </summary>
		/// <param name="setImageData">An image to show</param>
		/// <returns>WacomResult with data describing result of the operation (e.g. error occured while setting the image etc)</returns>
		public IDataResult<WacomResult> SetImage(SetImage setImageData)
		{
			var result = new DataResult<WacomResult>();

			if (setImageData == null)
			{
				result.AddViolation("SetImage object cannot be null");
				return result;
			}

			var setImageResult = _wacomPadHandler.SetImage(setImageData);
			if (setImageResult.HasViolations)
			{
				if (setImageResult.Data.ErrCode == "err_not_configured")
				{
					var configureResult = Configure(_bioPadRemoteConfiguration);
					if (configureResult.HasViolations)
					{
						// Unlike the other operations, a configure failure that is itself
						// "err_not_configured" is only logged, and SetImage returns an empty
						// result with no violations.
						if (configureResult.Data.ErrCode == "err_not_configured")
						{
							_logger.Warn(configureResult.Data.Text);
							return result;
						}
						result.MergeViolations( configureResult );
						return result;
					}

					setImageResult = _wacomPadHandler.SetImage(setImageData);
					if (setImageResult.HasViolations)
					{
						result.MergeViolations( setImageResult );
						return result;
					}
				}
				else
				{
					result.MergeViolations( setImageResult );
					return result;
				}

			}

			result.Data = setImageResult.Data;
			return result;
		}

		/// <summary>
		/// Confirms captured signature on the pad - must be used with StartSigning calls
		/// </summary>
		/// <returns>What button is pressed on the pad</returns>
		public IDataResult<ConfirmSignatureResult> ConfirmSignature()
		{
			var result = new DataResult<ConfirmSignatureResult>();

			// Only a form that StartSigning actually opened is closed.
			if (_outputRenderingRequired)
			{
				_signForm.CloseForm();
			}

			var confirmResult = _wacomPadHandler.ConfirmSignature();
			if (confirmResult.HasViolations)
			{
				if (confirmResult.Data.ErrCode == "err_not_configured")
				{
					var configureResult = Configure(_bioPadRemoteConfiguration);
					if (configureResult.HasViolations)
					{
						result.MergeViolations( configureResult );
						return result;
					}

					confirmResult = _wacomPadHandler.ConfirmSignature();
					if (confirmResult.HasViolations)
					{
						result.MergeViolations( confirmResult );
						return result;
					}
				}
				else
				{
					result.MergeViolations( confirmResult );
					return result;
				}
			}

			result.Data = confirmResult.Data;
			return result;
		}
		/// <summary>
		/// Clears entered signature on the pad and restarts signature capturing - must be used with StartSigning calls
		/// </summary>
		/// <returns>What button is pressed on the pad</returns>
		public IDataResult<WacomResult> RestartSigning()
		{
			var result = new DataResult<WacomResult>();

			// This expects StartSigning to have run first; before that the list is null and this
			// line throws.
			_capturedSignaturePoints.Clear();

			if (_outputRenderingRequired)
			{
				_signForm.RestartSigning();
			}

			var restartResult = _wacomPadHandler.RestartSignature();
			if (restartResult.HasViolations)
			{
				if (restartResult.Data.ErrCode == "err_not_configured")
				{
					var configureResult = Configure(_bioPadRemoteConfiguration);
					if (configureResult.HasViolations)
					{
						result.MergeViolations( configureResult );
						return result;
					}

					restartResult = _wacomPadHandler.RestartSignature();
					if (restartResult.HasViolations)
					{
						result.MergeViolations( restartResult );
						return result;
					}
				}
				else
				{
					result.MergeViolations( restartResult );
					return result;
				}
			}

			result.Data = restartResult.Data;
			return result;
		}

		/// <summary>
		///  Cancels signing on a pad - must be used with StartSigning calls
		/// </summary>
		/// <returns>What button is pressed on the pad</returns>
		public IDataResult<WacomResult> CancelSigning()
		{
			var result = new DataResult<WacomResult>();

			if (_outputRenderingRequired)
			{
				_signForm.CloseForm();
			}

			var cancelResult = _wacomPadHandler.CancelSignature();
			if (cancelResult.HasViolations)
			{
				if (cancelResult.Data.ErrCode == "err_not_configured")
				{
					var configureResult = Configure(_bioPadRemoteConfiguration);
					if (configureResult.HasViolations)
					{
						result.MergeViolations( configureResult );
						return result;
					}

					cancelResult = _wacomPadHandler.CancelSignature();
					if (cancelResult.HasViolations)
					{
						result.MergeViolations( cancelResult );
						return result;
					}
				}
				else
				{
					result.MergeViolations( cancelResult );
					return result;
				}
			}

			result.Data = cancelResult.Data;
			return result;
		}

		/// <summary>
		/// Simulates pressing a requested button on a pad.
		/// If SigningInitData.FakeMode = true, then simulating button press can be used to trigger some predefined events within BrineLia's Workflow Engine.
		/// </summary>
		/// <param name="pressButtonData">A button which will be pressed</param>
		/// <returns>WacomResult with data describing result of the operation</returns>
		public IDataResult<WacomResult> PressButton(PressButton pressButtonData)
		{
			var result = new DataResult<WacomResult>();
			// In fake mode no real press is sent. The requested event is remembered and signing is
			// started again, so the next non-visual callback raises _fakeButtonEvent instead of
			// the pad's own event type.
			if (SigningInitData.FakeMode)
			{
				_fakeButtonEvent = pressButtonData.Event;
				var pressResult = _wacomPadHandler.StartSigning(SigningInitData, _signingProgressDelegate);
				if (pressResult.HasViolations)
				{
					if (pressResult.Data?.ErrCode == "err_not_configured")
					{
						var configureResult = Configure(_bioPadRemoteConfiguration);
						if (configureResult.HasViolations)
						{
							result.MergeViolations( configureResult );
							return result;
						}

						pressResult = _wacomPadHandler.StartSigning(SigningInitData, _signingProgressDelegate);
						if (pressResult.HasViolations)
						{
							result.MergeViolations( pressResult );
							return result;
						}
					}
					else
					{
						result.MergeViolations( pressResult );
						return result;
					}
				}

				result.Data = pressResult.Data;
			}
			else
			{
				var pressResult = _wacomPadHandler.PressButton(pressButtonData);
				if (pressResult.HasViolations)
				{
					if (pressResult.Data.ErrCode == "err_not_configured")
					{
						var configureResult = Configure(_bioPadRemoteConfiguration);
						if (configureResult.HasViolations)
						{
							result.MergeViolations( configureResult );
							return result;
						}

						pressResult = _wacomPadHandler.PressButton(pressButtonData);
						if (pressResult.HasViolations)
						{
							result.MergeViolations( pressResult );
							return result;
						}
					}
					else
					{
						result.MergeViolations( pressResult );
						return result;
					}
				}
				result.Data = pressResult.Data;
			}


			return result;
		}

		#endregion

		#region API for internal use - BrineLia only!

		public IDataResult<WacomResult> Configure(PadConfiguration bioPadRemoteConfiguration)
		{
			var result = new DataResult<WacomResult>();

			// The configuration is stored before the call, even if it fails, so the next
			// "err_not_configured" retry and the parameterless Configure reuse it.
			_bioPadRemoteConfiguration = bioPadRemoteConfiguration;
			var configureResult = _wacomPadHandler.Configure(_bioPadRemoteConfiguration);
			if (configureResult.HasViolations)
			{
				result.MergeViolations( configureResult );
				return result;
			}

			result.Data = configureResult.Data;
			return result;
		}

		/// <summary>
		/// Configures the pad using already existing configuration data
		/// </summary>
		/// <returns>WacomResult with data describing result of the operation</returns>
		public IDataResult<WacomResult> Configure()
		{
			var result = new DataResult<WacomResult>();

			// Without a stored configuration there is nothing to resend, so this fails instead of
			// calling the handler.
			if (_bioPadRemoteConfiguration == null)
			{
				result.AddViolation("set BioPadRemote configuration first!");
				return result;
			}

			var configureResult = _wacomPadHandler.Configure(_bioPadRemoteConfiguration);
			if (configureResult.HasViolations)
			{
				result.MergeViolations( configureResult );
				return result;
			}

			result.Data = configureResult.Data;
			return result;
		}

		/// <summary>
		/// Gets pad info. If pad is not yet configured during the call then it will be configured.
		/// </summary>
		/// <returns>PadInfo object with data describing attached SigPad of null if pad is not present</returns>
		public IDataResult<PadInfo> GetPadInfo()
		{
			var result = new DataResult<PadInfo>();

			var padInfo = _wacomPadHandler.GetPadInfo();
			// Some handler replies carry data with an error code instead of violations, so both
			// shapes are checked. Data that is present without "err_not_configured" is returned as
			// the pad info unchanged.
			if (padInfo.Data != null)
			{
				if (padInfo.Data.ErrCode == "err_not_configured")
				{
					var configureResult = Configure(_bioPadRemoteConfiguration);
					if (configureResult.HasViolations)
					{
						result.MergeViolations( configureResult );
						return result;
					}

					padInfo = _wacomPadHandler.GetPadInfo();
					if (padInfo.HasViolations)
					{
						result.MergeViolations( padInfo );
						return result;
					}
				}

				result.Data = padInfo.Data;
			}
			else if (padInfo.HasViolations)
			{
				// This matches the handler's message text exactly; if that text changes, the
				// configure-and-retry path is skipped and the violation is returned.
				if (padInfo.Violations.First().Message == "The manager is NOT configured!")
				{
					var configureResult = Configure(_bioPadRemoteConfiguration);
					if (configureResult.HasViolations)
					{
						result.MergeViolations( configureResult );
						return result;
					}

					padInfo = _wacomPadHandler.GetPadInfo();
					if (padInfo.HasViolations)
					{
						result.MergeViolations( padInfo );
						return result;
					}

					result.Data = padInfo.Data;
				}
				else
				{
					result.MergeViolations( padInfo );
					return result;
				}
			}
			return result;
		}

		#endregion

		#region Private API

		private int SigningProgressHandler(string progressDataJson)
		{
			// Parallel.Invoke with one action runs it and waits for it to finish, so the callback
			// returns only after the result has been handled. Exceptions from the handling come
			// back wrapped in an AggregateException.
			Parallel.Invoke(() => HandlePadRemoteResult(progressDataJson));

			// The driver callback always gets 0, whatever the handling did.
			return 0;
		}

		private void HandlePadRemoteResult(string progressDataJson)
		{
			var sigResult = JsonConvert.DeserializeObject<SigningProgressCallbackResult>(progressDataJson);

			Violation violation;

			// An error still falls through to the switch below, so the points of an error reply
			// are kept; an error reply of any other Type raises only the error workflow event.
			if (sigResult.Result == "Error")
			{
				violation = new Violation(sigResult.Text, sigResult.ErrCode);
				HandleError(violation);
			}

			switch (sigResult.Type)
			{
				case "visualData":
					// Points are appended, never replaced: the form is re-rendered from the whole
					// accumulated list on every batch, so each callback redraws the full signature
					// so far.
					foreach (var point in sigResult.Signature)
					{
						_capturedSignaturePoints.Add(point);
					}
					if (_outputRenderingRequired)
					{
						// Points are scaled from pad coordinates by the pad's X and Y ratios, with
						// zero offset, before drawing.
						_signForm.RenderSignature(SignatureRenderer.ResizeSignaturePoints(_capturedSignaturePoints, _currentPadInfo.RatioX, _currentPadInfo.RatioY, 0, 0) );
					}
					break;
				case "outside":
					foreach (var point in sigResult.Signature)
					{
						_capturedSignaturePoints.Add(point);
					}
					if (_outputRenderingRequired)
					{
						_signForm.RenderSignature(SignatureRenderer.ResizeSignaturePoints(_capturedSignaturePoints, _currentPadInfo.RatioX, _currentPadInfo.RatioY, 0, 0));
						_signForm.NotifyOutside();
					}
					break;
				default:
					{
						if (sigResult.Result == "Error")
						{
							break;
						}
						// BrineLia "Press button" workflow event handling
						var eventName = SigningInitData.FakeMode
							? _fakeButtonEvent
							: sigResult.Type;

						var workflowEventParams = new WorkflowEventParams(SigningInitData.EntityId, eventName);
						_workflowManager.HandleEvent(workflowEventParams);
					}
					break;
			}
		}

		private void HandleError(Violation violation)
		{
			// The violation's details are not forwarded; the workflow only receives the configured
			// error event for the current entity.
			var workflowEventParams = new WorkflowEventParams(SigningInitData.EntityId, _errorWfEventId);
			_workflowManager.HandleEvent(workflowEventParams);
		}

		#endregion

		#region Private members

		private readonly string _errorWfEventId;
		private readonly ISignForm _signForm;
		private readonly WacomDriverBridge.SigningProgressCallback _signingProgressDelegate;
		private readonly IWacomPadHandler _wacomPadHandler;
		private readonly IWorkflowManager _workflowManager;
		private readonly ILog _logger;

		private List<SignaturePoint> _capturedSignaturePoints;
		private string _fakeButtonEvent;
		private PadConfiguration _bioPadRemoteConfiguration;
		private bool _outputRenderingRequired;
		private PadInfo _currentPadInfo;

		#endregion
	}
}
