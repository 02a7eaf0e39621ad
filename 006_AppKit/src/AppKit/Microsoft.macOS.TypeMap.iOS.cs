/*
 * Maps raw Objective-C object handles to managed AppKit objects through small sealed attribute
 * classes, each of which is applied to itself so that its type carries its own instance as
 * metadata. The ProtocolProxyAttribute subclasses each pair a protocol name string with a
 * CreateObject that wraps a handle and a bool in a freshly built wrapper object. The
 * NSObjectProxyAttribute subclasses each pair a CreateObject that builds the managed class around
 * a handle with a GetClassHandle that looks up an Objective-C class by name and clears its ref
 * flag. The classes share no state, and none of their methods depends on another having been
 * called first.
 */
using System;

using ObjCRuntime;
using Foundation;
using AppKit;

namespace AppKit {
	/// <summary>
	/// Applying the class to itself attaches one of its own instances to its type. The bare
	/// attribute form calls the public parameterless constructor, so that constructor has to stay
	/// public and take no arguments for this line to compile.
	/// </summary>
	[INSSearchFieldDelegate_Proxy]
	public sealed class INSSearchFieldDelegate_Proxy : ProtocolProxyAttribute {
		/// <summary>
		/// The body is empty because there is nothing to set up. Every instance behaves the same,
		/// so it makes no difference which instance a caller gets.
		/// </summary>
		public INSSearchFieldDelegate_Proxy () {}
		/// <summary>
		/// Builds a new wrapper on every call with no cache. Two calls with the same handle
		/// therefore yield two distinct managed objects, and a zero handle reaches the wrapper
		/// constructor as it is.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			// The handle and the bool are passed on unchanged and in the same order, so the
			// wrapper's constructor must take an IntPtr followed by a bool.
			return new NSSearchFieldDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSearchFieldDelegate"; }
	}
	/// <summary>
	/// Same shape as the class above; only the wrapper type and the returned string differ. Adding
	/// a protocol means copying one block and changing the attribute, the class name, the wrapper
	/// and the string together.
	/// </summary>
	[INSSeguePerforming_Proxy]
	public sealed class INSSeguePerforming_Proxy : ProtocolProxyAttribute {
		public INSSeguePerforming_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSeguePerformingWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSeguePerforming"; }
	}
	[INSServicesMenuRequestor_Proxy]
	public sealed class INSServicesMenuRequestor_Proxy : ProtocolProxyAttribute {
		public INSServicesMenuRequestor_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSServicesMenuRequestorWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSServicesMenuRequestor"; }
	}
	[INSSharingServiceDelegate_Proxy]
	public sealed class INSSharingServiceDelegate_Proxy : ProtocolProxyAttribute {
		public INSSharingServiceDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSharingServiceDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSharingServiceDelegate"; }
	}
	[INSSharingServicePickerDelegate_Proxy]
	public sealed class INSSharingServicePickerDelegate_Proxy : ProtocolProxyAttribute {
		public INSSharingServicePickerDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSharingServicePickerDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSharingServicePickerDelegate"; }
	}
	/// <summary>
	/// This class and the next differ by a single word in the wrapper and in the name (Toolbar
	/// versus TouchBar). Each proxy pairs exactly one wrapper with one name, so an edit to one pair
	/// has to leave the other untouched.
	/// </summary>
	[INSSharingServicePickerToolbarItemDelegate_Proxy]
	public sealed class INSSharingServicePickerToolbarItemDelegate_Proxy : ProtocolProxyAttribute {
		public INSSharingServicePickerToolbarItemDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSharingServicePickerToolbarItemDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSharingServicePickerToolbarItemDelegate"; }
	}
	[INSSharingServicePickerTouchBarItemDelegate_Proxy]
	public sealed class INSSharingServicePickerTouchBarItemDelegate_Proxy : ProtocolProxyAttribute {
		public INSSharingServicePickerTouchBarItemDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSharingServicePickerTouchBarItemDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSharingServicePickerTouchBarItemDelegate"; }
	}
	[INSSoundDelegate_Proxy]
	public sealed class INSSoundDelegate_Proxy : ProtocolProxyAttribute {
		public INSSoundDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSoundDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSoundDelegate"; }
	}
	/// <summary>
	/// The recognizer and synthesizer delegates get separate proxies with separate wrappers, even
	/// though their names differ only in the middle word.
	/// </summary>
	[INSSpeechRecognizerDelegate_Proxy]
	public sealed class INSSpeechRecognizerDelegate_Proxy : ProtocolProxyAttribute {
		public INSSpeechRecognizerDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSpeechRecognizerDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSpeechRecognizerDelegate"; }
	}
	[INSSpeechSynthesizerDelegate_Proxy]
	public sealed class INSSpeechSynthesizerDelegate_Proxy : ProtocolProxyAttribute {
		public INSSpeechSynthesizerDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSpeechSynthesizerDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSpeechSynthesizerDelegate"; }
	}
	[INSSplitViewDelegate_Proxy]
	public sealed class INSSplitViewDelegate_Proxy : ProtocolProxyAttribute {
		public INSSplitViewDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSplitViewDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSplitViewDelegate"; }
	}
	[INSSpringLoadingDestination_Proxy]
	public sealed class INSSpringLoadingDestination_Proxy : ProtocolProxyAttribute {
		public INSSpringLoadingDestination_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSSpringLoadingDestinationWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSSpringLoadingDestination"; }
	}
	[INSStackViewDelegate_Proxy]
	public sealed class INSStackViewDelegate_Proxy : ProtocolProxyAttribute {
		public INSStackViewDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSStackViewDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSStackViewDelegate"; }
	}
	[INSStandardKeyBindingResponding_Proxy]
	public sealed class INSStandardKeyBindingResponding_Proxy : ProtocolProxyAttribute {
		public INSStandardKeyBindingResponding_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSStandardKeyBindingRespondingWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSStandardKeyBindingResponding"; }
	}
	/// <summary>
	/// The data source and the delegate of the same view are separate entries, because each proxy
	/// reports only one protocol name and builds only one wrapper type.
	/// </summary>
	[INSTableViewDataSource_Proxy]
	public sealed class INSTableViewDataSource_Proxy : ProtocolProxyAttribute {
		public INSTableViewDataSource_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTableViewDataSourceWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTableViewDataSource"; }
	}
	[INSTableViewDelegate_Proxy]
	public sealed class INSTableViewDelegate_Proxy : ProtocolProxyAttribute {
		public INSTableViewDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTableViewDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTableViewDelegate"; }
	}
	[INSTabViewDelegate_Proxy]
	public sealed class INSTabViewDelegate_Proxy : ProtocolProxyAttribute {
		public INSTabViewDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTabViewDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTabViewDelegate"; }
	}
	/// <summary>
	/// This is the one protocol proxy whose string breaks the naming rule. See GetProtocolName
	/// below before copying this block as a template.
	/// </summary>
	[INSTextAttachmentCellProtocol_Proxy]
	public sealed class INSTextAttachmentCellProtocol_Proxy : ProtocolProxyAttribute {
		public INSTextAttachmentCellProtocol_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			// The wrapper name keeps the Protocol part of the class name,
			// NSTextAttachmentCellProtocolWrapper, in line with the other wrappers.
			return new NSTextAttachmentCellProtocolWrapper (v, w);
		}
		/// <summary>
		/// Here the string also drops Protocol. INSTextAttachmentCellProtocol_Proxy therefore
		/// reports NSTextAttachmentCell rather than NSTextAttachmentCellProtocol. Rewriting it to
		/// follow the usual pattern would change which protocol name this class reports.
		/// </summary>
		public override string GetProtocolName() { return "NSTextAttachmentCell"; }
	}
	[INSTextAttachmentContainer_Proxy]
	public sealed class INSTextAttachmentContainer_Proxy : ProtocolProxyAttribute {
		public INSTextAttachmentContainer_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextAttachmentContainerWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextAttachmentContainer"; }
	}
	[INSTextAttachmentLayout_Proxy]
	public sealed class INSTextAttachmentLayout_Proxy : ProtocolProxyAttribute {
		public INSTextAttachmentLayout_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextAttachmentLayoutWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextAttachmentLayout"; }
	}
	[INSTextCheckingClient_Proxy]
	public sealed class INSTextCheckingClient_Proxy : ProtocolProxyAttribute {
		public INSTextCheckingClient_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextCheckingClientWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextCheckingClient"; }
	}
	/// <summary>
	/// INSTextContent, INSTextContentManagerDelegate and INSTextContentStorageDelegate share a
	/// prefix but are three independent entries. Each has its own wrapper and its own full string,
	/// and none is derived from another.
	/// </summary>
	[INSTextContent_Proxy]
	public sealed class INSTextContent_Proxy : ProtocolProxyAttribute {
		public INSTextContent_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextContentWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextContent"; }
	}
	[INSTextContentManagerDelegate_Proxy]
	public sealed class INSTextContentManagerDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextContentManagerDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextContentManagerDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextContentManagerDelegate"; }
	}
	[INSTextContentStorageDelegate_Proxy]
	public sealed class INSTextContentStorageDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextContentStorageDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextContentStorageDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextContentStorageDelegate"; }
	}
	[INSTextDelegate_Proxy]
	public sealed class INSTextDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextDelegate"; }
	}
	[INSTextElementProvider_Proxy]
	public sealed class INSTextElementProvider_Proxy : ProtocolProxyAttribute {
		public INSTextElementProvider_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextElementProviderWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextElementProvider"; }
	}
	[INSTextFieldDelegate_Proxy]
	public sealed class INSTextFieldDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextFieldDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextFieldDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextFieldDelegate"; }
	}
	[INSTextFinderBarContainer_Proxy]
	public sealed class INSTextFinderBarContainer_Proxy : ProtocolProxyAttribute {
		public INSTextFinderBarContainer_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextFinderBarContainerWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextFinderBarContainer"; }
	}
	[INSTextFinderClient_Proxy]
	public sealed class INSTextFinderClient_Proxy : ProtocolProxyAttribute {
		public INSTextFinderClient_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextFinderClientWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextFinderClient"; }
	}
	/// <summary>
	/// NSTextInput and NSTextInputClient, in the next class, differ only by a suffix. Each is
	/// returned as a complete literal, and each maps to its own wrapper.
	/// </summary>
	[INSTextInput_Proxy]
	public sealed class INSTextInput_Proxy : ProtocolProxyAttribute {
		public INSTextInput_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextInputWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextInput"; }
	}
	[INSTextInputClient_Proxy]
	public sealed class INSTextInputClient_Proxy : ProtocolProxyAttribute {
		public INSTextInputClient_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextInputClientWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextInputClient"; }
	}
	/// <summary>
	/// A traits protocol is treated the same way as a delegate: the handle is wrapped, and the name
	/// follows the usual rule, giving NSTextInputTraits.
	/// </summary>
	[INSTextInputTraits_Proxy]
	public sealed class INSTextInputTraits_Proxy : ProtocolProxyAttribute {
		public INSTextInputTraits_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextInputTraitsWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextInputTraits"; }
	}
	[INSTextLayoutManagerDelegate_Proxy]
	public sealed class INSTextLayoutManagerDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextLayoutManagerDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextLayoutManagerDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextLayoutManagerDelegate"; }
	}
	[INSTextLayoutOrientationProvider_Proxy]
	public sealed class INSTextLayoutOrientationProvider_Proxy : ProtocolProxyAttribute {
		public INSTextLayoutOrientationProvider_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextLayoutOrientationProviderWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextLayoutOrientationProvider"; }
	}
	[INSTextLocation_Proxy]
	public sealed class INSTextLocation_Proxy : ProtocolProxyAttribute {
		public INSTextLocation_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextLocationWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextLocation"; }
	}
	[INSTextSelectionDataSource_Proxy]
	public sealed class INSTextSelectionDataSource_Proxy : ProtocolProxyAttribute {
		public INSTextSelectionDataSource_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextSelectionDataSourceWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextSelectionDataSource"; }
	}
	/// <summary>
	/// The storage delegate and the storage observing protocol in the next class share the
	/// NSTextStorage prefix. They keep separate wrappers, so a handle is wrapped according to
	/// whichever proxy is consulted.
	/// </summary>
	[INSTextStorageDelegate_Proxy]
	public sealed class INSTextStorageDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextStorageDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextStorageDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextStorageDelegate"; }
	}
	[INSTextStorageObserving_Proxy]
	public sealed class INSTextStorageObserving_Proxy : ProtocolProxyAttribute {
		public INSTextStorageObserving_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextStorageObservingWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextStorageObserving"; }
	}
	[INSTextViewDelegate_Proxy]
	public sealed class INSTextViewDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextViewDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextViewDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextViewDelegate"; }
	}
	[INSTextViewportLayoutControllerDelegate_Proxy]
	public sealed class INSTextViewportLayoutControllerDelegate_Proxy : ProtocolProxyAttribute {
		public INSTextViewportLayoutControllerDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTextViewportLayoutControllerDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTextViewportLayoutControllerDelegate"; }
	}
	/// <summary>
	/// The cell delegate and the field delegate in the next class are separate. Their strings
	/// differ by the word Cell, and that difference is mirrored in their wrapper names.
	/// </summary>
	[INSTokenFieldCellDelegate_Proxy]
	public sealed class INSTokenFieldCellDelegate_Proxy : ProtocolProxyAttribute {
		public INSTokenFieldCellDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTokenFieldCellDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTokenFieldCellDelegate"; }
	}
	[INSTokenFieldDelegate_Proxy]
	public sealed class INSTokenFieldDelegate_Proxy : ProtocolProxyAttribute {
		public INSTokenFieldDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTokenFieldDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTokenFieldDelegate"; }
	}
	[INSToolbarDelegate_Proxy]
	public sealed class INSToolbarDelegate_Proxy : ProtocolProxyAttribute {
		public INSToolbarDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSToolbarDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSToolbarDelegate"; }
	}
	/// <summary>
	/// Validation protocols are handled with the same two overrides as delegates. The string
	/// NSToolbarItemValidation follows the naming rule with no exception.
	/// </summary>
	[INSToolbarItemValidation_Proxy]
	public sealed class INSToolbarItemValidation_Proxy : ProtocolProxyAttribute {
		public INSToolbarItemValidation_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSToolbarItemValidationWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSToolbarItemValidation"; }
	}
	[INSTouchBarDelegate_Proxy]
	public sealed class INSTouchBarDelegate_Proxy : ProtocolProxyAttribute {
		public INSTouchBarDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTouchBarDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTouchBarDelegate"; }
	}
	[INSTouchBarProvider_Proxy]
	public sealed class INSTouchBarProvider_Proxy : ProtocolProxyAttribute {
		public INSTouchBarProvider_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSTouchBarProviderWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSTouchBarProvider"; }
	}
	[INSUserActivityRestoring_Proxy]
	public sealed class INSUserActivityRestoring_Proxy : ProtocolProxyAttribute {
		public INSUserActivityRestoring_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSUserActivityRestoringWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSUserActivityRestoring"; }
	}
	[INSUserInterfaceCompression_Proxy]
	public sealed class INSUserInterfaceCompression_Proxy : ProtocolProxyAttribute {
		public INSUserInterfaceCompression_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSUserInterfaceCompressionWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSUserInterfaceCompression"; }
	}
	[INSUserInterfaceItemIdentification_Proxy]
	public sealed class INSUserInterfaceItemIdentification_Proxy : ProtocolProxyAttribute {
		public INSUserInterfaceItemIdentification_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSUserInterfaceItemIdentificationWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSUserInterfaceItemIdentification"; }
	}
	[INSUserInterfaceItemSearching_Proxy]
	public sealed class INSUserInterfaceItemSearching_Proxy : ProtocolProxyAttribute {
		public INSUserInterfaceItemSearching_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSUserInterfaceItemSearchingWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSUserInterfaceItemSearching"; }
	}
	[INSUserInterfaceValidations_Proxy]
	public sealed class INSUserInterfaceValidations_Proxy : ProtocolProxyAttribute {
		public INSUserInterfaceValidations_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSUserInterfaceValidationsWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSUserInterfaceValidations"; }
	}
	/// <summary>
	/// The name here reads NSValidatedUserInterfaceItem, not NSUserInterfaceValidations, which is
	/// the string in the class above. Copying one block to make the other requires changing all
	/// four occurrences.
	/// </summary>
	[INSValidatedUserInterfaceItem_Proxy]
	public sealed class INSValidatedUserInterfaceItem_Proxy : ProtocolProxyAttribute {
		public INSValidatedUserInterfaceItem_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSValidatedUserInterfaceItemWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSValidatedUserInterfaceItem"; }
	}
	[INSViewContentSelectionInfo_Proxy]
	public sealed class INSViewContentSelectionInfo_Proxy : ProtocolProxyAttribute {
		public INSViewContentSelectionInfo_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSViewContentSelectionInfoWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSViewContentSelectionInfo"; }
	}
	[INSViewControllerPresentationAnimator_Proxy]
	public sealed class INSViewControllerPresentationAnimator_Proxy : ProtocolProxyAttribute {
		public INSViewControllerPresentationAnimator_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSViewControllerPresentationAnimatorWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSViewControllerPresentationAnimator"; }
	}
	[INSViewToolTipOwner_Proxy]
	public sealed class INSViewToolTipOwner_Proxy : ProtocolProxyAttribute {
		public INSViewToolTipOwner_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSViewToolTipOwnerWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSViewToolTipOwner"; }
	}
	/// <summary>
	/// NSWindowDelegate and NSWindowRestoration, in the next class, are separate entries built the
	/// same way, each with a new wrapper per call.
	/// </summary>
	[INSWindowDelegate_Proxy]
	public sealed class INSWindowDelegate_Proxy : ProtocolProxyAttribute {
		public INSWindowDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSWindowDelegateWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSWindowDelegate"; }
	}
	[INSWindowRestoration_Proxy]
	public sealed class INSWindowRestoration_Proxy : ProtocolProxyAttribute {
		public INSWindowRestoration_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSWindowRestorationWrapper (v, w);
		}
		public override string GetProtocolName() { return "NSWindowRestoration"; }
	}
	/// <summary>
	/// This is the last ProtocolProxyAttribute subclass. The classes after it derive from
	/// NSObjectProxyAttribute and override a different pair of members.
	/// </summary>
	[INSWritingToolsCoordinatorDelegate_Proxy]
	public sealed class INSWritingToolsCoordinatorDelegate_Proxy : ProtocolProxyAttribute {
		public INSWritingToolsCoordinatorDelegate_Proxy () {}
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new NSWritingToolsCoordinatorDelegateWrapper (v, w);
		}
		/// <summary>
		/// This string ends the protocol names. Every preceding GetProtocolName returns a constant
		/// literal, so the result does not depend on the instance or on any earlier call.
		/// </summary>
		public override string GetProtocolName() { return "NSWritingToolsCoordinatorDelegate"; }
	}
	/// <summary>
	/// The same self-application pattern as the protocol proxies, but the base class is
	/// NSObjectProxyAttribute. This changes both the CreateObject signature and the second
	/// override.
	/// </summary>
	[NSAccessibilityCustomAction_Proxy]
	public sealed class NSAccessibilityCustomAction_Proxy : NSObjectProxyAttribute {
		public NSAccessibilityCustomAction_Proxy () {}
		/// <summary>
		/// Takes only the handle, with no bool, and returns the concrete managed class itself
		/// rather than a wrapper. It does this by calling that class's IntPtr constructor directly,
		/// so a new instance is created on every call.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) { return new NSAccessibilityCustomAction (v); }
		/// <summary>
		/// The ref parameter is an output as far as this method is concerned. Its incoming value is
		/// never read and is overwritten before the class handle is returned.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v)
		{
			// Written unconditionally before the lookup. In every NSObjectProxyAttribute class
			// here, the caller's flag is false after the call, whatever it held before.
			v = false;
			// Class.GetHandle resolves the Objective-C class registered under this exact name.
			// Nothing stores the result, so each call repeats the lookup.
			return Class.GetHandle ("NSAccessibilityCustomAction");
		}
	}
	[NSAccessibilityCustomRotor_Proxy]
	public sealed class NSAccessibilityCustomRotor_Proxy : NSObjectProxyAttribute {
		public NSAccessibilityCustomRotor_Proxy () {}
		/// <summary>
		/// The managed type and the looked-up class name match here (NSAccessibilityCustomRotor for
		/// both), as they do for all but one of these classes.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) { return new NSAccessibilityCustomRotor (v); }
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("NSAccessibilityCustomRotor");
		}
	}
	[NSAccessibilityCustomRotorItemResult_Proxy]
	public sealed class NSAccessibilityCustomRotorItemResult_Proxy : NSObjectProxyAttribute {
		public NSAccessibilityCustomRotorItemResult_Proxy () {}
		/// <summary>
		/// The result class is built around the handle in the same way as the other accessibility
		/// types. Only the constructed type and the looked-up name change from block to block.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) { return new NSAccessibilityCustomRotorItemResult (v); }
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("NSAccessibilityCustomRotorItemResult");
		}
	}
	[NSAccessibilityCustomRotorItemSearchDelegate_Proxy]
	public sealed class NSAccessibilityCustomRotorItemSearchDelegate_Proxy : NSObjectProxyAttribute {
		public NSAccessibilityCustomRotorItemSearchDelegate_Proxy () {}
		/// <summary>
		/// The managed type built here is NSAccessibilityCustomRotorItemSearchDelegate, but the
		/// class handle below is looked up under a different string.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) { return new NSAccessibilityCustomRotorItemSearchDelegate (v); }
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Unlike the other NSObject proxies, which look up the plain class name, this one
			// looks up the name prefixed with Microsoft_macOS__AppKit_. The class found is
			// therefore the one registered under that prefixed form. This string and the
			// registered name have to stay in step.
			return Class.GetHandle ("Microsoft_macOS__AppKit_NSAccessibilityCustomRotorItemSearchDelegate");
		}
	}
	[NSAccessibilityCustomRotorSearchParameters_Proxy]
	public sealed class NSAccessibilityCustomRotorSearchParameters_Proxy : NSObjectProxyAttribute {
		public NSAccessibilityCustomRotorSearchParameters_Proxy () {}
		/// <summary>
		/// Follows the plain-name pattern again: the constructed type and the looked-up string are
		/// both NSAccessibilityCustomRotorSearchParameters.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) { return new NSAccessibilityCustomRotorSearchParameters (v); }
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("NSAccessibilityCustomRotorSearchParameters");
		}
	}
	[NSAccessibilityElement_Proxy]
	public sealed class NSAccessibilityElement_Proxy : NSObjectProxyAttribute {
		public NSAccessibilityElement_Proxy () {}
		public override NSObject CreateObject (IntPtr v) { return new NSAccessibilityElement (v); }
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("NSAccessibilityElement");
		}
	}
	/// <summary>
	/// A cell class handled exactly like the accessibility types. The base class imposes the same
	/// two overrides regardless of what the wrapped class is.
	/// </summary>
	[NSActionCell_Proxy]
	public sealed class NSActionCell_Proxy : NSObjectProxyAttribute {
		public NSActionCell_Proxy () {}
		public override NSObject CreateObject (IntPtr v) { return new NSActionCell (v); }
		public override IntPtr GetClassHandle (ref bool v)
		{
			// As in the other blocks, the flag is cleared before the lookup. A caller that passed
			// true still receives false.
			v = false;
			return Class.GetHandle ("NSActionCell");
		}
	}
	[NSAdaptiveImageGlyph_Proxy]
	public sealed class NSAdaptiveImageGlyph_Proxy : NSObjectProxyAttribute {
		public NSAdaptiveImageGlyph_Proxy () {}
		/// <summary>
		/// The last factory builds an NSAdaptiveImageGlyph around the handle, again allocating a
		/// fresh object on each call.
		/// </summary>
		public override NSObject CreateObject (IntPtr v) { return new NSAdaptiveImageGlyph (v); }
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The final lookup uses the plain class name NSAdaptiveImageGlyph, matching the type
			// constructed in CreateObject above.
			return Class.GetHandle ("NSAdaptiveImageGlyph");
		}
	}
}
