/*
 * Base for blocks filled from text key/value pairs. Process turns each key into a property name
 * with GetPropertyNameFromKey and finds a public instance property with that name on the runtime
 * type, ignoring case. It converts the string through the static table according to the property's
 * type and sets the property. Derived classes add properties and can override Process to rename
 * keys before calling the base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ALTALIX.Diver.DataFormats.Household
{
    public abstract class HouseholdBlockBase
    {
        /// <summary>
        /// Used for both DateTime and DateTime? values, which must match this exact pattern in the
        /// invariant culture with a 24-hour clock.
        /// </summary>
        private const string DATETIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Keyed by exact property type, so a float? property uses the Single? entry. Non-nullable
        /// entries throw on blank text, while nullable ones return null for empty or whitespace
        /// text. Single and Double parse with the invariant culture, so "3.6" uses a point as the
        /// decimal separator; the Int32 and Int64 entries use the current culture.
        /// </summary>
        private static readonly Dictionary<Type, Func<string, Object>> valueConversionActions;

        public String MacAddress { get; protected set; }

        public String SerialNumber { get; protected set; }

        public String FirmwareZE60 { get; protected set; }

        public String BootloaderZE60 { get; protected set; }

        public float? BatteryVoltageInV { get; protected set; }

        static HouseholdBlockBase()
        {
            HouseholdBlockBase.valueConversionActions = new Dictionary<Type, Func<String, Object>>
                {
                { 
                    typeof( String ),
                    ( value ) => value
                },
                { 
                    typeof( Int32 ),
                    ( value ) =>
                    {
                        return Int32.Parse( value );
                    }
                },
                { 
                    typeof( Int32? ),
                    ( value ) =>
                    {
                        if ( String.IsNullOrWhiteSpace( value ) )
                        {
                            return null; 
                        }

                        return Int32.Parse( value );
                    }
                },
                { 
                    typeof( Int64 ), 
                    ( value ) =>
                    {
                        return Int64.Parse( value ); 
                    }
                }, 
                { 
                    typeof( Int64? ), 
                    ( value ) =>
                    {
                        if ( String.IsNullOrWhiteSpace( value ) )
                        {
                            return null; 
                        }

                        return Int64.Parse( value ); 
                    }
                }, 
                { 
                    typeof( Single ), 
                    ( value ) =>
                    {
                        return Single.Parse( value, CultureInfo.InvariantCulture ); 
                    }
                }, 
                { 
                    typeof( Single? ), 
                    ( value ) =>
                    {
                        if ( String.IsNullOrWhiteSpace( value ) )
                        {
                            return null;
                        }

                        return Single.Parse( value, CultureInfo.InvariantCulture ); 
                        } 
                }, 
                {
                    typeof( Double ), 
                    ( value ) =>
                    {
                        return Double.Parse( value, CultureInfo.InvariantCulture ); 
                    }
                }, 
                { 
                    typeof( Double? ), 
                    ( value ) =>
                    {
                        if ( String.IsNullOrWhiteSpace( value ) )
                        {
                            return null;
                        }

                        return Double.Parse( value, CultureInfo.InvariantCulture ); 
                    }
                }, 
                {
                    typeof( DateTime ),
                    ( value ) =>
                    { 
                        return DateTime.ParseExact( value, DATETIME_FORMAT, CultureInfo.InvariantCulture ); 
                    }
                },
                { 
                    typeof( DateTime? ),
                    ( value ) =>
                    {
                        if ( String.IsNullOrWhiteSpace( value ) )
                        {
                            return null;
                        }

                        return DateTime.ParseExact( value, DATETIME_FORMAT, CultureInfo.InvariantCulture );
                    }
                }
            };
        }

        public virtual bool Process( String key, String value )
        {
            String propertyName = GetPropertyNameFromKey( key );
            PropertyInfo property = GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance );
            // Process returns false only when no matching property exists or it has no setter.
            // Parse errors from the converters are not caught and surface as exceptions.
            if ( property == null || !property.CanWrite )
            {
                return false;
            }

            Object convertedValue = value;
            // A property type with no entry in the table receives the raw string unchanged.
            if ( valueConversionActions.ContainsKey( property.PropertyType ) )
            {
                convertedValue = valueConversionActions[property.PropertyType]( value );
            }

            property.SetValue( this, convertedValue, new object[ 0 ] );
            return true;
        }

        public string GetPropertyNameFromKey( string key )
        {
            if ( String.IsNullOrWhiteSpace( key ) )
            {
                // Blank keys throw instead of returning false, so Process also throws for them.
                throw new ArgumentException( "Cannot be null, empty or whitespaces" , "key" );
            }

            // Spaces are removed before the unit pattern runs, so a unit never contains spaces.
            // "%" is replaced first, so "[%]" ends up as "InPercentage".
            string propertyName = key.Replace( " ", "" );
            propertyName = propertyName.Replace( "%", "Percentage" );

            string captureUnitPattern = @"\[(.*?)\]";
            MatchCollection matches = Regex.Matches( propertyName, captureUnitPattern );
            // Matches are replaced from last to first, so rewriting one match does not shift the
            // indexes of earlier ones. "Signal strength [dBm]" becomes "Signalstrength[dBm]" and
            // then "SignalstrengthIndBm", which matches SignalStrengthInDbm case-insensitively.
            for ( var i = matches.Count - 1; i >= 0; i-- )
            {
                var match = matches[i];
                var before = propertyName.Remove( match.Index );
                var after = propertyName.Substring( match.Index + match.Length );
                var unitName = match.Value.Substring( 1, match.Value.Length - 2 );
                propertyName = String.Format( "{0}In{1}{2}", before, unitName, after );
            }

            return propertyName;
        }
    }
}
