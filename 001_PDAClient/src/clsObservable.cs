/*
 * Holds one string value and notifies named subscribers when ProcessChange sees it change, either
 * by text or, with UseFloatForComparison, by its parsed float. ForceChange notifies regardless of
 * the value. A flag keeps callbacks that set the value again from notifying recursively: the
 * nested value is stored but not announced.
 */
using System.Collections.Generic;

namespace PDAClient
{
   // Observer Pattern

   public class clsObservable
   {
      private string _currentValue = "";
      private Dictionary<string, subscription> _subscriptions = new Dictionary<string, subscription>();
      private bool _processing;
      public string CurrentValue { get { return _currentValue; } }

      public void ResetCurrentValue()
      {
         // Clears without notifying, so the next ProcessChange compares against "".
         _currentValue = "";
      }

      // Simpler Versions of CurrentValue for Database entries

      public bool CurrentValue_bool { get { return ( (_currentValue == "true") ); } }
      public int CurrentValue_int { get { return (HHSUtils2.TryConvertToInt32(_currentValue)); } }
      public float CurrentValue_float { get { return (HHSUtils2.TryConvertToSingle(_currentValue)); } }

      public bool UseFloatForComparison { get; set; }

      public clsObservable( string value )
      {
         _currentValue = ( (value == null) ? "" : value );
      }

      public void subscribe( string Name, subscription Subscription, bool bFire )
      {
         // Reusing a name replaces the earlier subscription; with bFire the callback runs once
         // right away with its own name, even though nothing changed.
         _subscriptions[Name] = new subscription( Subscription.Invoke );
         if (bFire)
         {
            Subscription.Invoke( Name );
         }
      }

      public void ForceChange( string newval )
      {
         bool bUseFloatForComparison = UseFloatForComparison;
         // Appending a space makes the stored text differ from newval (null gives " " against ""),
         // and text comparison is forced. Every subscriber is therefore notified unless a
         // notification is already running, and the caller's float setting is restored afterwards.
         _currentValue = newval + " ";
         UseFloatForComparison = false;
         ProcessChange( newval );
         UseFloatForComparison = bUseFloatForComparison;
      }

      public void ProcessChange( string newval )
      {
         string oldval = _currentValue;
         // The old float is read before the new value is stored.
         float oldfloat = ( ( UseFloatForComparison ) ? CurrentValue_float : 0 );
         _currentValue = ( (newval == null) ? "" : newval );

         // A call made from inside a subscriber stores its value but returns here, so no one is
         // notified about it.
         if (_processing)
         {
            return;
         }

         // In float mode a change from "2.0" to "2.00" notifies no one, but clearing to "" always
         // notifies. In text mode any difference, including case or spaces, notifies.
         if (( UseFloatForComparison && ( ( ( _currentValue == "" ) && ( oldval != "" ) ) || ( oldfloat != CurrentValue_float ) ) ) ||
             ( !UseFloatForComparison && ( oldval != _currentValue ) ))
         {
            _processing = true;
            try
            {
               foreach (KeyValuePair<string, subscription> elem in _subscriptions)
               {
                  // Each subscriber receives its own name; one that subscribes a new name during
                  // this loop changes the dictionary, and the enumeration throws.
                  elem.Value.Invoke( elem.Key );
               }
            }
            finally
            {
               // Reset even when a subscriber throws, so later changes notify again; subscribers
               // after the one that threw are skipped for this change.
               _processing = false;
            }
         }
      }
   }
}
