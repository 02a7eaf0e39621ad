using System;
using System.Runtime.CompilerServices;
using ObjCRuntime;
using Foundation;
using Accessibility;
namespace AppKit {
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityButtonWrapper" />.</summary>
	[NSAccessibilityButtonWrapper_Proxy ()]
	public sealed class NSAccessibilityButtonWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityButtonWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityButtonWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityCheckBoxWrapper" />.</summary>
	[NSAccessibilityCheckBoxWrapper_Proxy ()]
	public sealed class NSAccessibilityCheckBoxWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityCheckBoxWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityCheckBoxWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityColorWrapper" />.</summary>
	[NSAccessibilityColorWrapper_Proxy ()]
	public sealed class NSAccessibilityColorWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityColorWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityColorWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityContainsTransientUIWrapper" />.</summary>
	[NSAccessibilityContainsTransientUIWrapper_Proxy ()]
	public sealed class NSAccessibilityContainsTransientUIWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityContainsTransientUIWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityContainsTransientUIWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityCustomRotorItemSearchDelegateWrapper" />.</summary>
	[NSAccessibilityCustomRotorItemSearchDelegateWrapper_Proxy ()]
	public sealed class NSAccessibilityCustomRotorItemSearchDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityCustomRotorItemSearchDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityCustomRotorItemSearchDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityElementLoadingWrapper" />.</summary>
	[NSAccessibilityElementLoadingWrapper_Proxy ()]
	public sealed class NSAccessibilityElementLoadingWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityElementLoadingWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityElementLoadingWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityElementProtocolWrapper" />.</summary>
	[NSAccessibilityElementProtocolWrapper_Proxy ()]
	public sealed class NSAccessibilityElementProtocolWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityElementProtocolWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityElementProtocolWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityGroupWrapper" />.</summary>
	[NSAccessibilityGroupWrapper_Proxy ()]
	public sealed class NSAccessibilityGroupWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityGroupWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityGroupWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityImageWrapper" />.</summary>
	[NSAccessibilityImageWrapper_Proxy ()]
	public sealed class NSAccessibilityImageWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityImageWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityImageWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityLayoutAreaWrapper" />.</summary>
	[NSAccessibilityLayoutAreaWrapper_Proxy ()]
	public sealed class NSAccessibilityLayoutAreaWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityLayoutAreaWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityLayoutAreaWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityLayoutItemWrapper" />.</summary>
	[NSAccessibilityLayoutItemWrapper_Proxy ()]
	public sealed class NSAccessibilityLayoutItemWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityLayoutItemWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityLayoutItemWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityListWrapper" />.</summary>
	[NSAccessibilityListWrapper_Proxy ()]
	public sealed class NSAccessibilityListWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityListWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityListWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityNavigableStaticTextWrapper" />.</summary>
	[NSAccessibilityNavigableStaticTextWrapper_Proxy ()]
	public sealed class NSAccessibilityNavigableStaticTextWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityNavigableStaticTextWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityNavigableStaticTextWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityOutlineWrapper" />.</summary>
	[NSAccessibilityOutlineWrapper_Proxy ()]
	public sealed class NSAccessibilityOutlineWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityOutlineWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityOutlineWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityProgressIndicatorWrapper" />.</summary>
	[NSAccessibilityProgressIndicatorWrapper_Proxy ()]
	public sealed class NSAccessibilityProgressIndicatorWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityProgressIndicatorWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityProgressIndicatorWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityRadioButtonWrapper" />.</summary>
	[NSAccessibilityRadioButtonWrapper_Proxy ()]
	public sealed class NSAccessibilityRadioButtonWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityRadioButtonWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityRadioButtonWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityRowWrapper" />.</summary>
	[NSAccessibilityRowWrapper_Proxy ()]
	public sealed class NSAccessibilityRowWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityRowWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityRowWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilitySliderWrapper" />.</summary>
	[NSAccessibilitySliderWrapper_Proxy ()]
	public sealed class NSAccessibilitySliderWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilitySliderWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilitySliderWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityStaticTextWrapper" />.</summary>
	[NSAccessibilityStaticTextWrapper_Proxy ()]
	public sealed class NSAccessibilityStaticTextWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityStaticTextWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityStaticTextWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityStepperWrapper" />.</summary>
	[NSAccessibilityStepperWrapper_Proxy ()]
	public sealed class NSAccessibilityStepperWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityStepperWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityStepperWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilitySwitchWrapper" />.</summary>
	[NSAccessibilitySwitchWrapper_Proxy ()]
	public sealed class NSAccessibilitySwitchWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilitySwitchWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilitySwitchWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityTableWrapper" />.</summary>
	[NSAccessibilityTableWrapper_Proxy ()]
	public sealed class NSAccessibilityTableWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityTableWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityTableWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAccessibilityWrapper" />.</summary>
	[NSAccessibilityWrapper_Proxy ()]
	public sealed class NSAccessibilityWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAccessibilityWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAccessibilityWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAlertDelegateWrapper" />.</summary>
	[NSAlertDelegateWrapper_Proxy ()]
	public sealed class NSAlertDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAlertDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAlertDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAlignmentFeedbackTokenWrapper" />.</summary>
	[NSAlignmentFeedbackTokenWrapper_Proxy ()]
	public sealed class NSAlignmentFeedbackTokenWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAlignmentFeedbackTokenWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAlignmentFeedbackTokenWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAnimationDelegateWrapper" />.</summary>
	[NSAnimationDelegateWrapper_Proxy ()]
	public sealed class NSAnimationDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAnimationDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAnimationDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSAppearanceCustomizationWrapper" />.</summary>
	[NSAppearanceCustomizationWrapper_Proxy ()]
	public sealed class NSAppearanceCustomizationWrapper_Proxy : INativeObjectProxyAttribute {
		public NSAppearanceCustomizationWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSAppearanceCustomizationWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSApplicationDelegateWrapper" />.</summary>
	[NSApplicationDelegateWrapper_Proxy ()]
	public sealed class NSApplicationDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSApplicationDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSApplicationDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSBrowserDelegateWrapper" />.</summary>
	[NSBrowserDelegateWrapper_Proxy ()]
	public sealed class NSBrowserDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSBrowserDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSBrowserDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCandidateListTouchBarItemDelegateWrapper" />.</summary>
	[NSCandidateListTouchBarItemDelegateWrapper_Proxy ()]
	public sealed class NSCandidateListTouchBarItemDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCandidateListTouchBarItemDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCandidateListTouchBarItemDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCloudSharingServiceDelegateWrapper" />.</summary>
	[NSCloudSharingServiceDelegateWrapper_Proxy ()]
	public sealed class NSCloudSharingServiceDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCloudSharingServiceDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCloudSharingServiceDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCloudSharingValidationWrapper" />.</summary>
	[NSCloudSharingValidationWrapper_Proxy ()]
	public sealed class NSCloudSharingValidationWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCloudSharingValidationWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCloudSharingValidationWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionLayoutContainerWrapper" />.</summary>
	[NSCollectionLayoutContainerWrapper_Proxy ()]
	public sealed class NSCollectionLayoutContainerWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionLayoutContainerWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionLayoutContainerWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionLayoutEnvironmentWrapper" />.</summary>
	[NSCollectionLayoutEnvironmentWrapper_Proxy ()]
	public sealed class NSCollectionLayoutEnvironmentWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionLayoutEnvironmentWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionLayoutEnvironmentWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionLayoutVisibleItemWrapper" />.</summary>
	[NSCollectionLayoutVisibleItemWrapper_Proxy ()]
	public sealed class NSCollectionLayoutVisibleItemWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionLayoutVisibleItemWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionLayoutVisibleItemWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionViewDataSourceWrapper" />.</summary>
	[NSCollectionViewDataSourceWrapper_Proxy ()]
	public sealed class NSCollectionViewDataSourceWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionViewDataSourceWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionViewDataSourceWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionViewDelegateFlowLayoutWrapper" />.</summary>
	[NSCollectionViewDelegateFlowLayoutWrapper_Proxy ()]
	public sealed class NSCollectionViewDelegateFlowLayoutWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionViewDelegateFlowLayoutWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionViewDelegateFlowLayoutWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionViewDelegateWrapper" />.</summary>
	[NSCollectionViewDelegateWrapper_Proxy ()]
	public sealed class NSCollectionViewDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionViewDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionViewDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionViewElementWrapper" />.</summary>
	[NSCollectionViewElementWrapper_Proxy ()]
	public sealed class NSCollectionViewElementWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionViewElementWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionViewElementWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionViewPrefetchingWrapper" />.</summary>
	[NSCollectionViewPrefetchingWrapper_Proxy ()]
	public sealed class NSCollectionViewPrefetchingWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionViewPrefetchingWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionViewPrefetchingWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSCollectionViewSectionHeaderViewWrapper" />.</summary>
	[NSCollectionViewSectionHeaderViewWrapper_Proxy ()]
	public sealed class NSCollectionViewSectionHeaderViewWrapper_Proxy : INativeObjectProxyAttribute {
		public NSCollectionViewSectionHeaderViewWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSCollectionViewSectionHeaderViewWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSColorChangingWrapper" />.</summary>
	[NSColorChangingWrapper_Proxy ()]
	public sealed class NSColorChangingWrapper_Proxy : INativeObjectProxyAttribute {
		public NSColorChangingWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSColorChangingWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSComboBoxCellDataSourceWrapper" />.</summary>
	[NSComboBoxCellDataSourceWrapper_Proxy ()]
	public sealed class NSComboBoxCellDataSourceWrapper_Proxy : INativeObjectProxyAttribute {
		public NSComboBoxCellDataSourceWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSComboBoxCellDataSourceWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSComboBoxDataSourceWrapper" />.</summary>
	[NSComboBoxDataSourceWrapper_Proxy ()]
	public sealed class NSComboBoxDataSourceWrapper_Proxy : INativeObjectProxyAttribute {
		public NSComboBoxDataSourceWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSComboBoxDataSourceWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSComboBoxDelegateWrapper" />.</summary>
	[NSComboBoxDelegateWrapper_Proxy ()]
	public sealed class NSComboBoxDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSComboBoxDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSComboBoxDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSControlTextEditingDelegateWrapper" />.</summary>
	[NSControlTextEditingDelegateWrapper_Proxy ()]
	public sealed class NSControlTextEditingDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSControlTextEditingDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSControlTextEditingDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSDatePickerCellDelegateWrapper" />.</summary>
	[NSDatePickerCellDelegateWrapper_Proxy ()]
	public sealed class NSDatePickerCellDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSDatePickerCellDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSDatePickerCellDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSDockTilePlugInWrapper" />.</summary>
	[NSDockTilePlugInWrapper_Proxy ()]
	public sealed class NSDockTilePlugInWrapper_Proxy : INativeObjectProxyAttribute {
		public NSDockTilePlugInWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSDockTilePlugInWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSDraggingDestinationWrapper" />.</summary>
	[NSDraggingDestinationWrapper_Proxy ()]
	public sealed class NSDraggingDestinationWrapper_Proxy : INativeObjectProxyAttribute {
		public NSDraggingDestinationWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSDraggingDestinationWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSDraggingInfoWrapper" />.</summary>
	[NSDraggingInfoWrapper_Proxy ()]
	public sealed class NSDraggingInfoWrapper_Proxy : INativeObjectProxyAttribute {
		public NSDraggingInfoWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSDraggingInfoWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSDraggingSourceWrapper" />.</summary>
	[NSDraggingSourceWrapper_Proxy ()]
	public sealed class NSDraggingSourceWrapper_Proxy : INativeObjectProxyAttribute {
		public NSDraggingSourceWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSDraggingSourceWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSDrawerDelegateWrapper" />.</summary>
	[NSDrawerDelegateWrapper_Proxy ()]
	public sealed class NSDrawerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSDrawerDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSDrawerDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSEditorRegistrationWrapper" />.</summary>
	[NSEditorRegistrationWrapper_Proxy ()]
	public sealed class NSEditorRegistrationWrapper_Proxy : INativeObjectProxyAttribute {
		public NSEditorRegistrationWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSEditorRegistrationWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSEditorWrapper" />.</summary>
	[NSEditorWrapper_Proxy ()]
	public sealed class NSEditorWrapper_Proxy : INativeObjectProxyAttribute {
		public NSEditorWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSEditorWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSFilePromiseProviderDelegateWrapper" />.</summary>
	[NSFilePromiseProviderDelegateWrapper_Proxy ()]
	public sealed class NSFilePromiseProviderDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSFilePromiseProviderDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSFilePromiseProviderDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSFontChangingWrapper" />.</summary>
	[NSFontChangingWrapper_Proxy ()]
	public sealed class NSFontChangingWrapper_Proxy : INativeObjectProxyAttribute {
		public NSFontChangingWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSFontChangingWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSGestureRecognizerDelegateWrapper" />.</summary>
	[NSGestureRecognizerDelegateWrapper_Proxy ()]
	public sealed class NSGestureRecognizerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSGestureRecognizerDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSGestureRecognizerDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSHapticFeedbackPerformerWrapper" />.</summary>
	[NSHapticFeedbackPerformerWrapper_Proxy ()]
	public sealed class NSHapticFeedbackPerformerWrapper_Proxy : INativeObjectProxyAttribute {
		public NSHapticFeedbackPerformerWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSHapticFeedbackPerformerWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSImageDelegateWrapper" />.</summary>
	[NSImageDelegateWrapper_Proxy ()]
	public sealed class NSImageDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSImageDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSImageDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSLayerDelegateContentsScaleUpdatingWrapper" />.</summary>
	[NSLayerDelegateContentsScaleUpdatingWrapper_Proxy ()]
	public sealed class NSLayerDelegateContentsScaleUpdatingWrapper_Proxy : INativeObjectProxyAttribute {
		public NSLayerDelegateContentsScaleUpdatingWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSLayerDelegateContentsScaleUpdatingWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSLayoutManagerDelegateWrapper" />.</summary>
	[NSLayoutManagerDelegateWrapper_Proxy ()]
	public sealed class NSLayoutManagerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSLayoutManagerDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSLayoutManagerDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSMatrixDelegateWrapper" />.</summary>
	[NSMatrixDelegateWrapper_Proxy ()]
	public sealed class NSMatrixDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSMatrixDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSMatrixDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSMenuDelegateWrapper" />.</summary>
	[NSMenuDelegateWrapper_Proxy ()]
	public sealed class NSMenuDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSMenuDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSMenuDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSMenuItemValidationWrapper" />.</summary>
	[NSMenuItemValidationWrapper_Proxy ()]
	public sealed class NSMenuItemValidationWrapper_Proxy : INativeObjectProxyAttribute {
		public NSMenuItemValidationWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSMenuItemValidationWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSMenuValidationWrapper" />.</summary>
	[NSMenuValidationWrapper_Proxy ()]
	public sealed class NSMenuValidationWrapper_Proxy : INativeObjectProxyAttribute {
		public NSMenuValidationWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSMenuValidationWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSOpenSavePanelDelegateWrapper" />.</summary>
	[NSOpenSavePanelDelegateWrapper_Proxy ()]
	public sealed class NSOpenSavePanelDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSOpenSavePanelDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSOpenSavePanelDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSOutlineViewDataSourceWrapper" />.</summary>
	[NSOutlineViewDataSourceWrapper_Proxy ()]
	public sealed class NSOutlineViewDataSourceWrapper_Proxy : INativeObjectProxyAttribute {
		public NSOutlineViewDataSourceWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSOutlineViewDataSourceWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSOutlineViewDelegateWrapper" />.</summary>
	[NSOutlineViewDelegateWrapper_Proxy ()]
	public sealed class NSOutlineViewDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSOutlineViewDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSOutlineViewDelegateWrapper ((NativeHandle) v,w);}
	}
	/// <summary>An Objective-C proxy type used when calling <see cref="NSPageControllerDelegateWrapper" />.</summary>
	[NSPageControllerDelegateWrapper_Proxy ()]
	public sealed class NSPageControllerDelegateWrapper_Proxy : INativeObjectProxyAttribute {
		public NSPageControllerDelegateWrapper_Proxy ():base () { }
		public override INativeObject CreateObject (System.IntPtr v,bool w) { return new NSPageControllerDelegateWrapper ((NativeHandle) v,w);}
	}
}
