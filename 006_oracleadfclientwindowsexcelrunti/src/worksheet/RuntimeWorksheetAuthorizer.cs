using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.om.api;

using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.worksheet;

/// <summary>
/// Enables/Disables a <see cref="RuntimeWorksheet"/> if the authorization state of
/// the <see cref="BindingContainer"/> of that worksheet changes.
/// </summary>
internal class RuntimeWorksheetAuthorizer : IDisableable
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="worksheet">worksheet</param>
    internal RuntimeWorksheetAuthorizer(RuntimeWorksheet worksheet)
    {
        Worksheet = worksheet;
        HookAuthorizationChangedEvent();
    }

    /// <summary>
    /// Reports a worksheet authorization failure
    /// </summary>
    /// <param name="inner">inner exception</param>
    internal static void ReportAuthorizationFailure(Exception inner)
    {
        MsgUtils.ReportError(new RTErrors.WorksheetNotAuthorizedException(inner));
    }

    /// <summary>
    /// Checks that the underlying <see cref="BindingContainer"/> is authorized
    /// and throws a <see cref="RTErrors.WorksheetNotAuthorizedException"/> if not authorized
    /// </summary>
    internal void CheckBindingContainerAuthorization()
    {
        if (BindingContainer.Authorization == BindingContainer.AuthorizationState.NotAuthorized)
        {
            throw new RTErrors.WorksheetNotAuthorizedException();
        }
    }

    #region Query

    /// <summary>
    /// Was the <see cref="BindingContainer"/>.AuthorizationChanged hooked?
    /// </summary>
    private bool AuthorizationChangedHooked { get; set; }

    /// <summary>
    /// Was the <see cref="Worksheet"/>'s Activated event hooked when the
    /// underlying <see cref="BindingContainer"/> is NotAuthorized?
    /// </summary>
    private bool DisabledSheetEventsHooked { get; set; }

    /// <summary>
    /// The specified <see cref="RuntimeWorksheet"/> for this instance
    /// </summary>
    private RuntimeWorksheet Worksheet { get; set; }

    /// <summary>
    /// The underlying <see cref="ExcelWorksheet"/> for the <see cref="RuntimeWorksheet"/>
    /// </summary>
    private ExcelWorksheet ExcelWorksheet
    {
        get
        {
            return Worksheet.Worksheet;
        }
    }

    /// <summary>
    /// The underlying <see cref="BindingContainer"/> for the <see cref="RuntimeWorksheet"/>
    /// </summary>
    private BindingContainer BindingContainer
    {
        get
        {
            return Worksheet.BindingContainer;
        }
    }

    #endregion Query

    /// <summary>
    /// Terminates this instance so that it can be garbage collected
    /// </summary>
    internal void Terminate()
    {
        UnhookEvents();
    }

    /// <summary>
    /// Enable the resource(s) controlled by this authorizer
    /// </summary>
    public void Enable()
    {
        // we only support disabling w/ disablement mode: InstanceLifeSpan
        throw new NotSupportedException("only disabling with disablement mode InstanceLifeSpan is supported");
    }

    /// <summary>
    /// Disable the resource(s) controlled by this authorizer
    /// </summary>
    /// <param name="disableMode">user has requested for disablement</param>
    public void Disable(DisablementMode disableMode)
    {
        if (disableMode == DisablementMode.InstanceLifeSpan)
        {
            UnhookEvents();
        }
        else
        {
            throw new ArgumentOutOfRangeException("disableMode", disableMode, "unexpected value for enum type");
        }
    }

    #region AuthorizationChanged event handling

    private void HookAuthorizationChangedEvent()
    {
        if (!AuthorizationChangedHooked)
        {
            // Authorization state is itself a property that can be queried during the lifespan
            // of a binding container. That being said, this event is fired only initially,
            // when Populate produces a different Authorization state.
            BindingContainer.AuthorizationChanged += HandleAuthorizationChanged;
            AuthorizationChangedHooked = true;
        }
    }

    private void UnhookAuthorizationChangedEvent()
    {
        if (AuthorizationChangedHooked)
        {
            BindingContainer.AuthorizationChanged -= HandleAuthorizationChanged;
            AuthorizationChangedHooked = false;
        }
    }

    private void HandleAuthorizationChanged(object sender, AuthorizationChangedEventArgs args)
    {
        if (!(sender is BindingContainer))
        {
            throw new ArgumentException("sender must be a non-null BindingContainer instance", "sender");
        }
        if (args == null)
        {
            throw new ArgumentNullException("args");
        }
        BindingContainer.AuthorizationState previous = args.PreviousValue;
        BindingContainer.AuthorizationState current = args.NewValue;

        if (Worksheet.IsDeleted)
        {
            // The worksheet might have been deleted, for example
            // as part of RuntimeApplication.DiscardInternalSheets()
            // (user creates a new applicaton while this application is open)
            return;
        }

        Logger.CommonLogger.LogVerbose("authorization change for binding container: " +
                                "{0}, previous: {1}, current: {2}",
                                BindingContainer.Id, previous, current);
        switch (current)
        {
            case BindingContainer.AuthorizationState.FullyAuthorized:
            case BindingContainer.AuthorizationState.AttributesPartiallyAuthorized:
                EnableWorksheet();
                break;

            case BindingContainer.AuthorizationState.NotAuthorized:
                DisableWorksheet();
                break;

            default:
                throw new InvalidOperationException("Unexpected AuthorizationState for NewValue: " + current);
        }
    }

    #endregion AuthorizationChanged event handling

    #region Handling events for disabled worksheet

    /// <summary>
    /// Handles the Activated event for a disabled (non-authorized) worksheet
    /// </summary>
    /// <param name="sender">event sender</param>
    /// <param name="args">event args</param>
    private void HandleWorksheetActivationForDisabledSheet(object sender, WorksheetEventArgs args)
    {
        if (args == null)
        {
            throw new ArgumentNullException("args");
        }
        if (BindingContainer.Authorization == BindingContainer.AuthorizationState.NotAuthorized)
        {
            Logger.CommonLogger.LogVerbose("user attempted to activate worksheet: {0} but is " +
                     "not authorized for binding container: {1}",
                     ExcelWorksheet, BindingContainer.Id);
            ReportAuthorizationFailure(null);
        }
        else
        {
            Logger.CommonLogger.LogVerbose("activated disabled worksheet: {0} but unexpectedly has " +
                     "Authorization: {1} for binding container: {2}",
                     ExcelWorksheet, BindingContainer.Authorization, BindingContainer.Id);
        }
    }

    private void UnhookEvents()
    {
        UnhookAuthorizationChangedEvent();
        UnhookDisabledSheetEvents();
    }

    /// <summary>
    /// Disables the worksheet
    /// </summary>
    private void DisableWorksheet()
    {
        Worksheet.Disable(DisablementMode.Recoverable);
        HookDisabledSheetEvents();
    }

    /// <summary>
    /// Enables the worksheet
    /// </summary>
    private void EnableWorksheet()
    {
        UnhookDisabledSheetEvents();
        Worksheet.Enable();
    }

    private void HookDisabledSheetEvents()
    {
        if (!DisabledSheetEventsHooked)
        {
            ExcelWorksheet.Activated += HandleWorksheetActivationForDisabledSheet;
            DisabledSheetEventsHooked = true;
        }
    }

    private void UnhookDisabledSheetEvents()
    {
        if (DisabledSheetEventsHooked)
        {
            ExcelWorksheet.Activated -= HandleWorksheetActivationForDisabledSheet;
            DisabledSheetEventsHooked = false;
        }
    }

    #endregion Handling events for disabled worksheet
}
