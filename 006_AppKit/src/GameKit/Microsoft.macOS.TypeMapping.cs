/*
 * Maps native Objective-C objects and protocols to managed GameKit and GameplayKit types through
 * small factory attributes. Each class derives from ProtocolProxyAttribute or
 * NSObjectProxyAttribute and is applied to itself, so reflection over the class finds an instance
 * of that same factory. Protocol proxies wrap a native handle and a flag in a wrapper object and
 * report the protocol name. Object proxies build a managed NSObject subclass from a native handle
 * and look up the Objective-C class handle by name. None of the classes holds fields, so their
 * methods keep no shared state and may be called in any order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Foundation;
using ObjCRuntime;

namespace GameKit
{
	/// <summary>
	/// Protocol proxy for GKGameSessionEventListener. Putting the attribute on its own class lets a
	/// reflection lookup on this type return a ready instance of the factory.
	/// </summary>
	[IGKGameSessionEventListener_Proxy]
	public sealed class IGKGameSessionEventListener_Proxy : ProtocolProxyAttribute
	{
		/// <summary>
		/// Empty parameterless constructor; with no fields there is nothing to set up, so all
		/// instances behave the same.
		/// </summary>
		public IGKGameSessionEventListener_Proxy ()
		{
		}

		/// <summary>
		/// Passes the handle v and the flag w straight to the wrapper constructor without checking
		/// either, so a zero handle is handed on unchanged.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKGameSessionEventListenerWrapper(v, w);
		}

		/// <summary>
		/// Returns a constant literal that spells the protocol name exactly; the result never
		/// depends on the instance.
		/// </summary>
		public override string GetProtocolName ()
		{
			return "GKGameSessionEventListener";
		}
	}
	
	/// <summary>
	/// Invite-listener proxy with the same two overrides: the wrapper factory and the fixed
	/// protocol name.
	/// </summary>
	[IGKInviteEventListener_Proxy]
	public sealed class IGKInviteEventListener_Proxy : ProtocolProxyAttribute
	{
		public IGKInviteEventListener_Proxy ()
		{
		}

		/// <summary>
		/// Builds a new GKInviteEventListenerWrapper on every call; nothing is cached, so repeated
		/// calls with one handle give separate wrapper objects.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKInviteEventListenerWrapper(v, w);
		}

		/// <summary>
		/// The literal must stay identical to the native protocol name, because it is the only link
		/// this proxy gives between the wrapper and that protocol.
		/// </summary>
		public override string GetProtocolName ()
		{
			return "GKInviteEventListener";
		}
	}
	
	/// <summary>
	/// Proxy for the leaderboard view controller delegate protocol, shaped like the other protocol
	/// proxies in this namespace.
	/// </summary>
	[IGKLeaderboardViewControllerDelegate_Proxy]
	public sealed class IGKLeaderboardViewControllerDelegate_Proxy : ProtocolProxyAttribute
	{
		public IGKLeaderboardViewControllerDelegate_Proxy ()
		{
		}

		/// <summary>
		/// Both arguments are forwarded in the same order, v and then w, that the wrapper
		/// constructor takes.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKLeaderboardViewControllerDelegateWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKLeaderboardViewControllerDelegate";
		}
	}
	
	/// <summary>
	/// Local player listener proxy; its factory returns the matching wrapper, typed only as
	/// INativeObject.
	/// </summary>
	[IGKLocalPlayerListener_Proxy]
	public sealed class IGKLocalPlayerListener_Proxy : ProtocolProxyAttribute
	{
		public IGKLocalPlayerListener_Proxy ()
		{
		}

		/// <summary>
		/// The return type is INativeObject, so callers get the wrapper through that interface and
		/// cast it if they need more.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKLocalPlayerListenerWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKLocalPlayerListener";
		}
	}
	
	/// <summary>
	/// Match delegate proxy; the protocol name and the wrapper type both come from GKMatchDelegate.
	/// </summary>
	[IGKMatchDelegate_Proxy]
	public sealed class IGKMatchDelegate_Proxy : ProtocolProxyAttribute
	{
		public IGKMatchDelegate_Proxy ()
		{
		}

		/// <summary>
		/// No validation here; any handle and flag pair goes to GKMatchDelegateWrapper as given.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKMatchDelegateWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKMatchDelegate";
		}
	}
	
	/// <summary>
	/// Proxy for the matchmaker view controller delegate protocol.
	/// </summary>
	[IGKMatchmakerViewControllerDelegate_Proxy]
	public sealed class IGKMatchmakerViewControllerDelegate_Proxy : ProtocolProxyAttribute
	{
		public IGKMatchmakerViewControllerDelegate_Proxy ()
		{
		}

		/// <summary>
		/// Wraps the handle in GKMatchmakerViewControllerDelegateWrapper, passing the flag w along
		/// unchanged.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKMatchmakerViewControllerDelegateWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKMatchmakerViewControllerDelegate";
		}
	}
	
	/// <summary>
	/// Saved game listener proxy with the usual wrapper factory and protocol name.
	/// </summary>
	[IGKSavedGameListener_Proxy]
	public sealed class IGKSavedGameListener_Proxy : ProtocolProxyAttribute
	{
		public IGKSavedGameListener_Proxy ()
		{
		}

		/// <summary>
		/// Each call allocates a fresh GKSavedGameListenerWrapper around v.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKSavedGameListenerWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKSavedGameListener";
		}
	}
	
	/// <summary>
	/// Session delegate proxy; it follows the same shape as its neighbours.
	/// </summary>
	[IGKSessionDelegate_Proxy]
	public sealed class IGKSessionDelegate_Proxy : ProtocolProxyAttribute
	{
		public IGKSessionDelegate_Proxy ()
		{
		}

		/// <summary>
		/// The flag w is not read here, only forwarded to the wrapper constructor.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKSessionDelegateWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKSessionDelegate";
		}
	}
	
	/// <summary>
	/// Proxy for the turn-based event handler delegate protocol.
	/// </summary>
	[IGKTurnBasedEventHandlerDelegate_Proxy]
	public sealed class IGKTurnBasedEventHandlerDelegate_Proxy : ProtocolProxyAttribute
	{
		public IGKTurnBasedEventHandlerDelegate_Proxy ()
		{
		}

		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKTurnBasedEventHandlerDelegateWrapper(v, w);
		}

		/// <summary>
		/// Returns the delegate protocol name, which differs from the GKTurnBasedEventListener name
		/// returned by the next proxy.
		/// </summary>
		public override string GetProtocolName ()
		{
			return "GKTurnBasedEventHandlerDelegate";
		}
	}
	
	/// <summary>
	/// Turn-based event listener proxy, distinct from the handler-delegate proxy above.
	/// </summary>
	[IGKTurnBasedEventListener_Proxy]
	public sealed class IGKTurnBasedEventListener_Proxy : ProtocolProxyAttribute
	{
		public IGKTurnBasedEventListener_Proxy ()
		{
		}

		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKTurnBasedEventListenerWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKTurnBasedEventListener";
		}
	}
	
	/// <summary>
	/// Proxy for the turn-based matchmaker view controller delegate protocol.
	/// </summary>
	[IGKTurnBasedMatchmakerViewControllerDelegate_Proxy]
	public sealed class IGKTurnBasedMatchmakerViewControllerDelegate_Proxy : ProtocolProxyAttribute
	{
		public IGKTurnBasedMatchmakerViewControllerDelegate_Proxy ()
		{
		}

		/// <summary>
		/// Forwards v and w unchanged to the matching wrapper type.
		/// </summary>
		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKTurnBasedMatchmakerViewControllerDelegateWrapper(v, w);
		}

		public override string GetProtocolName ()
		{
			return "GKTurnBasedMatchmakerViewControllerDelegate";
		}
	}
	
	/// <summary>
	/// Last GameKit protocol proxy, covering GKViewController.
	/// </summary>
	[IGKViewController_Proxy]
	public sealed class IGKViewController_Proxy : ProtocolProxyAttribute
	{
		public IGKViewController_Proxy ()
		{
		}

		public override INativeObject CreateObject (IntPtr v, bool w)
		{
			return new GKViewControllerWrapper(v, w);
		}

		/// <summary>
		/// Constant protocol name; unlike the other GameKit proxies, it has no Delegate or Listener
		/// suffix.
		/// </summary>
		public override string GetProtocolName ()
		{
			return "GKViewController";
		}
	}
}

namespace GameplayKit
{
	/// <summary>
	/// Object proxy for GKAgent. Instead of protocol wrappers, these proxies create managed
	/// NSObject subclasses and supply a native class handle in place of a protocol name.
	/// </summary>
	[GKAgent_Proxy]
	public sealed class GKAgent_Proxy : NSObjectProxyAttribute
	{
		public GKAgent_Proxy ()
		{
		}

		/// <summary>
		/// Creates a new managed GKAgent around handle v on every call; the same handle passed
		/// twice gives two distinct managed objects.
		/// </summary>
		public override NSObject CreateObject (IntPtr v)
		{
			return new GKAgent (v);
		}

		/// <summary>
		/// Overwrites the ref flag v with false whatever the caller passed in, then returns the
		/// handle found by looking up the class name.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKAgent");
		}
	}
	
	[GKAgent2D_Proxy]
	public sealed class GKAgent2D_Proxy : NSObjectProxyAttribute
	{
		public GKAgent2D_Proxy ()
		{
		}

		/// <summary>
		/// Same pattern for the two-dimensional agent; the managed type and the looked-up name
		/// match.
		/// </summary>
		public override NSObject CreateObject (IntPtr v)
		{
			return new GKAgent2D (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKAgent2D");
		}
	}
	
	[GKAgent3D_Proxy]
	public sealed class GKAgent3D_Proxy : NSObjectProxyAttribute
	{
		public GKAgent3D_Proxy ()
		{
		}

		/// <summary>
		/// Builds a GKAgent3D around the handle without checking that the native object belongs to
		/// that class.
		/// </summary>
		public override NSObject CreateObject (IntPtr v)
		{
			return new GKAgent3D (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKAgent3D");
		}
	}
	
	/// <summary>
	/// Delegate proxy whose class lookup does not use the bare type name.
	/// </summary>
	[GKAgentDelegate_Proxy]
	public sealed class GKAgentDelegate_Proxy : NSObjectProxyAttribute
	{
		public GKAgentDelegate_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKAgentDelegate (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The name carries a long prefix made of underscores and namespace parts, so it finds
			// a class registered under that full string, not one called GKAgentDelegate; both ends
			// must spell it the same way.
			return Class.GetHandle ("Microsoft_macOS__GameplayKit_GKAgentDelegate");
		}
	}
	
	/// <summary>
	/// Random-source proxy; the Objective-C class name equals the managed type name.
	/// </summary>
	[GKARC4RandomSource_Proxy]
	public sealed class GKARC4RandomSource_Proxy : NSObjectProxyAttribute
	{
		public GKARC4RandomSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKARC4RandomSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKARC4RandomSource");
		}
	}
	
	/// <summary>
	/// Behavior proxy; a plain handle-to-object factory plus class lookup.
	/// </summary>
	[GKBehavior_Proxy]
	public sealed class GKBehavior_Proxy : NSObjectProxyAttribute
	{
		public GKBehavior_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKBehavior (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKBehavior");
		}
	}
	
	/// <summary>
	/// First of several noise-source proxies, each of which maps one native noise class to its
	/// managed twin.
	/// </summary>
	[GKBillowNoiseSource_Proxy]
	public sealed class GKBillowNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKBillowNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKBillowNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKBillowNoiseSource");
		}
	}
	
	/// <summary>
	/// Checkerboard noise-source proxy of the same form.
	/// </summary>
	[GKCheckerboardNoiseSource_Proxy]
	public sealed class GKCheckerboardNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKCheckerboardNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKCheckerboardNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKCheckerboardNoiseSource");
		}
	}
	
	/// <summary>
	/// Circle obstacle proxy, one of four obstacle mappings in this namespace.
	/// </summary>
	[GKCircleObstacle_Proxy]
	public sealed class GKCircleObstacle_Proxy : NSObjectProxyAttribute
	{
		public GKCircleObstacle_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKCircleObstacle (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKCircleObstacle");
		}
	}
	
	/// <summary>
	/// Coherent noise-source proxy.
	/// </summary>
	[GKCoherentNoiseSource_Proxy]
	public sealed class GKCoherentNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKCoherentNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKCoherentNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKCoherentNoiseSource");
		}
	}
	
	/// <summary>
	/// Component proxy; the native and managed names are both GKComponent.
	/// </summary>
	[GKComponent_Proxy]
	public sealed class GKComponent_Proxy : NSObjectProxyAttribute
	{
		public GKComponent_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKComponent (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKComponent");
		}
	}
	
	/// <summary>
	/// This proxy overrides only GetClassHandle, so object creation falls back to whatever
	/// NSObjectProxyAttribute provides.
	/// </summary>
	[GKComponentSystem_Proxy]
	public sealed class GKComponentSystem_Proxy : NSObjectProxyAttribute
	{
		public GKComponentSystem_Proxy ()
		{
		}

		/// <summary>
		/// The lone override still forces the flag to false and resolves the class by its exact
		/// name.
		/// </summary>
		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKComponentSystem");
		}
	}

	/// <summary>
	/// Composite behavior proxy, mapped apart from the plain GKBehavior proxy above.
	/// </summary>
	[GKCompositeBehavior_Proxy]
	public sealed class GKCompositeBehavior_Proxy : NSObjectProxyAttribute
	{
		public GKCompositeBehavior_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKCompositeBehavior (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKCompositeBehavior");
		}
	}
	
	/// <summary>
	/// Constant noise-source proxy.
	/// </summary>
	[GKConstantNoiseSource_Proxy]
	public sealed class GKConstantNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKConstantNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKConstantNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKConstantNoiseSource");
		}
	}
	
	/// <summary>
	/// Cylinders noise-source proxy.
	/// </summary>
	[GKCylindersNoiseSource_Proxy]
	public sealed class GKCylindersNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKCylindersNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKCylindersNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKCylindersNoiseSource");
		}
	}
	
	/// <summary>
	/// Decision node proxy, one half of the decision-tree pair.
	/// </summary>
	[GKDecisionNode_Proxy]
	public sealed class GKDecisionNode_Proxy : NSObjectProxyAttribute
	{
		public GKDecisionNode_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKDecisionNode (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKDecisionNode");
		}
	}
	
	/// <summary>
	/// Decision tree proxy.
	/// </summary>
	[GKDecisionTree_Proxy]
	public sealed class GKDecisionTree_Proxy : NSObjectProxyAttribute
	{
		public GKDecisionTree_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKDecisionTree (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKDecisionTree");
		}
	}
	
	/// <summary>
	/// Entity proxy; the same name is used for the managed type and the native class.
	/// </summary>
	[GKEntity_Proxy]
	public sealed class GKEntity_Proxy : NSObjectProxyAttribute
	{
		public GKEntity_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKEntity (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKEntity");
		}
	}
	
	/// <summary>
	/// Gaussian distribution proxy.
	/// </summary>
	[GKGaussianDistribution_Proxy]
	public sealed class GKGaussianDistribution_Proxy : NSObjectProxyAttribute
	{
		public GKGaussianDistribution_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGaussianDistribution (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGaussianDistribution");
		}
	}
	
	/// <summary>
	/// Goal proxy.
	/// </summary>
	[GKGoal_Proxy]
	public sealed class GKGoal_Proxy : NSObjectProxyAttribute
	{
		public GKGoal_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGoal (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGoal");
		}
	}
	
	/// <summary>
	/// Graph proxy, the base of the graph mappings that follow.
	/// </summary>
	[GKGraph_Proxy]
	public sealed class GKGraph_Proxy : NSObjectProxyAttribute
	{
		public GKGraph_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGraph (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGraph");
		}
	}
	
	/// <summary>
	/// Graph node proxy; the 2D and 3D node proxies below each map to their own class.
	/// </summary>
	[GKGraphNode_Proxy]
	public sealed class GKGraphNode_Proxy : NSObjectProxyAttribute
	{
		public GKGraphNode_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGraphNode (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGraphNode");
		}
	}
	
	/// <summary>
	/// Two-dimensional graph node proxy.
	/// </summary>
	[GKGraphNode2D_Proxy]
	public sealed class GKGraphNode2D_Proxy : NSObjectProxyAttribute
	{
		public GKGraphNode2D_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGraphNode2D (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGraphNode2D");
		}
	}
	
	/// <summary>
	/// Three-dimensional graph node proxy.
	/// </summary>
	[GKGraphNode3D_Proxy]
	public sealed class GKGraphNode3D_Proxy : NSObjectProxyAttribute
	{
		public GKGraphNode3D_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGraphNode3D (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGraphNode3D");
		}
	}
	
	/// <summary>
	/// Grid graph proxy.
	/// </summary>
	[GKGridGraph_Proxy]
	public sealed class GKGridGraph_Proxy : NSObjectProxyAttribute
	{
		public GKGridGraph_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGridGraph (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGridGraph");
		}
	}
	
	/// <summary>
	/// Grid graph node proxy.
	/// </summary>
	[GKGridGraphNode_Proxy]
	public sealed class GKGridGraphNode_Proxy : NSObjectProxyAttribute
	{
		public GKGridGraphNode_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKGridGraphNode (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKGridGraphNode");
		}
	}
	
	/// <summary>
	/// Linear congruential random-source proxy.
	/// </summary>
	[GKLinearCongruentialRandomSource_Proxy]
	public sealed class GKLinearCongruentialRandomSource_Proxy : NSObjectProxyAttribute
	{
		public GKLinearCongruentialRandomSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKLinearCongruentialRandomSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKLinearCongruentialRandomSource");
		}
	}
	
	/// <summary>
	/// Mersenne Twister random-source proxy.
	/// </summary>
	[GKMersenneTwisterRandomSource_Proxy]
	public sealed class GKMersenneTwisterRandomSource_Proxy : NSObjectProxyAttribute
	{
		public GKMersenneTwisterRandomSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKMersenneTwisterRandomSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKMersenneTwisterRandomSource");
		}
	}
	
	/// <summary>
	/// Like the component-system proxy, this one has no CreateObject override and supplies only the
	/// class handle.
	/// </summary>
	[GKMeshGraph_Proxy]
	public sealed class GKMeshGraph_Proxy : NSObjectProxyAttribute
	{
		public GKMeshGraph_Proxy ()
		{
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKMeshGraph");
		}
	}

	/// <summary>
	/// Proxy whose managed and native names differ only in letter case.
	/// </summary>
	[GKMinMaxStrategist_Proxy]
	public sealed class GKMinMaxStrategist_Proxy : NSObjectProxyAttribute
	{
		public GKMinMaxStrategist_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKMinMaxStrategist (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// The native name is spelled with a lowercase m in Minmax, unlike the managed type;
			// Objective-C class lookup is case-sensitive, so this exact spelling must stay.
			return Class.GetHandle ("GKMinmaxStrategist");
		}
	}
	
	/// <summary>
	/// Monte Carlo strategist proxy; here the managed and native spellings agree.
	/// </summary>
	[GKMonteCarloStrategist_Proxy]
	public sealed class GKMonteCarloStrategist_Proxy : NSObjectProxyAttribute
	{
		public GKMonteCarloStrategist_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKMonteCarloStrategist (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKMonteCarloStrategist");
		}
	}
	
	/// <summary>
	/// Noise proxy, separate from the noise-source proxies.
	/// </summary>
	[GKNoise_Proxy]
	public sealed class GKNoise_Proxy : NSObjectProxyAttribute
	{
		public GKNoise_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKNoise (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKNoise");
		}
	}
	
	/// <summary>
	/// Noise map proxy.
	/// </summary>
	[GKNoiseMap_Proxy]
	public sealed class GKNoiseMap_Proxy : NSObjectProxyAttribute
	{
		public GKNoiseMap_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKNoiseMap (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKNoiseMap");
		}
	}
	
	/// <summary>
	/// Base noise-source proxy; every specific noise source has a proxy of its own.
	/// </summary>
	[GKNoiseSource_Proxy]
	public sealed class GKNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKNoiseSource");
		}
	}
	
	/// <summary>
	/// Predicate rule proxy; the native name keeps the NS prefix.
	/// </summary>
	[GKNSPredicateRule_Proxy]
	public sealed class GKNSPredicateRule_Proxy : NSObjectProxyAttribute
	{
		public GKNSPredicateRule_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKNSPredicateRule (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKNSPredicateRule");
		}
	}
	
	/// <summary>
	/// Base obstacle proxy.
	/// </summary>
	[GKObstacle_Proxy]
	public sealed class GKObstacle_Proxy : NSObjectProxyAttribute
	{
		public GKObstacle_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKObstacle (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKObstacle");
		}
	}
	
	/// <summary>
	/// Obstacle graph proxy.
	/// </summary>
	[GKObstacleGraph_Proxy]
	public sealed class GKObstacleGraph_Proxy : NSObjectProxyAttribute
	{
		public GKObstacleGraph_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKObstacleGraph (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKObstacleGraph");
		}
	}
	
	/// <summary>
	/// Another proxy that has only the class-handle override and no object factory.
	/// </summary>
	[GKOctree_Proxy]
	public sealed class GKOctree_Proxy : NSObjectProxyAttribute
	{
		public GKOctree_Proxy ()
		{
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKOctree");
		}
	}

	/// <summary>
	/// Octree node proxy; unlike the octree proxy, it does define CreateObject.
	/// </summary>
	[GKOctreeNode_Proxy]
	public sealed class GKOctreeNode_Proxy : NSObjectProxyAttribute
	{
		public GKOctreeNode_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKOctreeNode (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKOctreeNode");
		}
	}
	
	/// <summary>
	/// Path proxy.
	/// </summary>
	[GKPath_Proxy]
	public sealed class GKPath_Proxy : NSObjectProxyAttribute
	{
		public GKPath_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKPath (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKPath");
		}
	}
	
	/// <summary>
	/// Perlin noise-source proxy.
	/// </summary>
	[GKPerlinNoiseSource_Proxy]
	public sealed class GKPerlinNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKPerlinNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKPerlinNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKPerlinNoiseSource");
		}
	}
	
	/// <summary>
	/// Polygon obstacle proxy.
	/// </summary>
	[GKPolygonObstacle_Proxy]
	public sealed class GKPolygonObstacle_Proxy : NSObjectProxyAttribute
	{
		public GKPolygonObstacle_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKPolygonObstacle (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKPolygonObstacle");
		}
	}
	
	/// <summary>
	/// Managed name capitalises Tree, while the native lookup below uses the lowercase spelling
	/// Quadtree.
	/// </summary>
	[GKQuadTree_Proxy]
	public sealed class GKQuadTree_Proxy : NSObjectProxyAttribute
	{
		public GKQuadTree_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKQuadTree (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Looked up as GKQuadtree; changing the case to match the managed name would make the
			// lookup miss the native class.
			return Class.GetHandle ("GKQuadtree");
		}
	}
	
	/// <summary>
	/// Quadtree node proxy with the same case difference as its parent proxy.
	/// </summary>
	[GKQuadTreeNode_Proxy]
	public sealed class GKQuadTreeNode_Proxy : NSObjectProxyAttribute
	{
		public GKQuadTreeNode_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKQuadTreeNode (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			// Lowercase tree in the native name, unlike the managed GKQuadTreeNode.
			return Class.GetHandle ("GKQuadtreeNode");
		}
	}
	
	/// <summary>
	/// Random distribution proxy.
	/// </summary>
	[GKRandomDistribution_Proxy]
	public sealed class GKRandomDistribution_Proxy : NSObjectProxyAttribute
	{
		public GKRandomDistribution_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKRandomDistribution (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKRandomDistribution");
		}
	}
	
	/// <summary>
	/// Base random-source proxy.
	/// </summary>
	[GKRandomSource_Proxy]
	public sealed class GKRandomSource_Proxy : NSObjectProxyAttribute
	{
		public GKRandomSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKRandomSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKRandomSource");
		}
	}
	
	/// <summary>
	/// Ridged noise-source proxy.
	/// </summary>
	[GKRidgedNoiseSource_Proxy]
	public sealed class GKRidgedNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKRidgedNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKRidgedNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKRidgedNoiseSource");
		}
	}
	
	/// <summary>
	/// Proxy with only the class-handle override, like the component-system, mesh-graph and octree
	/// proxies.
	/// </summary>
	[GKRTree_Proxy]
	public sealed class GKRTree_Proxy : NSObjectProxyAttribute
	{
		public GKRTree_Proxy ()
		{
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKRTree");
		}
	}

	/// <summary>
	/// Rule proxy.
	/// </summary>
	[GKRule_Proxy]
	public sealed class GKRule_Proxy : NSObjectProxyAttribute
	{
		public GKRule_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKRule (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKRule");
		}
	}
	
	/// <summary>
	/// Rule system proxy.
	/// </summary>
	[GKRuleSystem_Proxy]
	public sealed class GKRuleSystem_Proxy : NSObjectProxyAttribute
	{
		public GKRuleSystem_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKRuleSystem (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKRuleSystem");
		}
	}
	
	/// <summary>
	/// Scene proxy.
	/// </summary>
	[GKScene_Proxy]
	public sealed class GKScene_Proxy : NSObjectProxyAttribute
	{
		public GKScene_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKScene (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKScene");
		}
	}
	
	/// <summary>
	/// SceneKit node component proxy.
	/// </summary>
	[GKSCNNodeComponent_Proxy]
	public sealed class GKSCNNodeComponent_Proxy : NSObjectProxyAttribute
	{
		public GKSCNNodeComponent_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKSCNNodeComponent (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKSCNNodeComponent");
		}
	}
	
	/// <summary>
	/// Shuffled distribution proxy.
	/// </summary>
	[GKShuffledDistribution_Proxy]
	public sealed class GKShuffledDistribution_Proxy : NSObjectProxyAttribute
	{
		public GKShuffledDistribution_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKShuffledDistribution (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKShuffledDistribution");
		}
	}
	
	/// <summary>
	/// SpriteKit node component proxy.
	/// </summary>
	[GKSKNodeComponent_Proxy]
	public sealed class GKSKNodeComponent_Proxy : NSObjectProxyAttribute
	{
		public GKSKNodeComponent_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKSKNodeComponent (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKSKNodeComponent");
		}
	}
	
	/// <summary>
	/// Sphere obstacle proxy.
	/// </summary>
	[GKSphereObstacle_Proxy]
	public sealed class GKSphereObstacle_Proxy : NSObjectProxyAttribute
	{
		public GKSphereObstacle_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKSphereObstacle (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			v = false;
			return Class.GetHandle ("GKSphereObstacle");
		}
	}
	
	/// <summary>
	/// Spheres noise-source proxy, the last mapping in the namespace.
	/// </summary>
	[GKSpheresNoiseSource_Proxy]
	public sealed class GKSpheresNoiseSource_Proxy : NSObjectProxyAttribute
	{
		public GKSpheresNoiseSource_Proxy ()
		{
		}

		public override NSObject CreateObject (IntPtr v)
		{
			return new GKSpheresNoiseSource (v);
		}

		public override IntPtr GetClassHandle (ref bool v)
		{
			// As in every object proxy here, the flag is reset to false before the name lookup
			// runs.
			v = false;
			return Class.GetHandle ("GKSpheresNoiseSource");
		}
	}
}
