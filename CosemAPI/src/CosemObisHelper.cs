/*
 * Holds the dotted six-group OBIS logical names of meter objects, tells which kind of object a
 * given code names, and builds codes for numbered instances. Codes live as public static fields
 * and as read-only properties that return literals. Predicates either compare the text exactly or
 * parse it into a CosemObisCode and test groups a to f, so some match whole families of codes.
 * Overloads that take a CosemObisCode turn it into text with ToString and pass it to the string
 * version. Builders parse a template code and overwrite one group from a 1-based number.
 */
using CosemDlmsUtilities;
using System;
using System.Collections.Generic;
using CosemAPI.Structures;

namespace CosemAPI
{
    /// <summary>
    /// Has no instance members; everything is reached through the type name.
    /// </summary>
    public class CosemObisHelper
    {
        #region OBIS strings

        /// <summary>
        /// These fields are assignable at run time, and every predicate reads them at call time, so
        /// reassigning one changes what those predicates match.
        /// </summary>
        public static string PlcSignalStrength = "0.0.28.5.0.255";

        public static string RelayObis = "0.0.96.3.10.255";

        public static string PlcMacAddress = "0.0.28.6.0.255";
        public static string PlcFirmwareVersion = "0.0.28.7.0.255";

        public static string PlcSignalInjectionPhaseSelector = "0.0.94.48.231.255";

        public static string PlcPrimeChannelSelector = "0.0.128.14.5.255";
        public static string PlcPrimeTechnologySelector = "0.0.128.14.4.255";
        public static string PlcPrimeCommunicationModeWithMasterSelector = "0.0.94.48.234.255";
        public static string PlcPrimeBandsPlan = "0.0.94.48.235.255";
        public static string PlcPrimeActualBandSelector = "0.0.94.48.236.255";

        /// <summary>
        /// Serves as the template for both billing-period builders, which overwrite group e;
        /// IsBillingsPeriod accepts d of 1 or 2 with any e.
        /// </summary>
        public static string BillingPeriodObis = "0.0.98.1.0.255";

        /// <summary>
        /// The two tariff codes differ only in group a: IsActiveTariffName accepts only this one,
        /// while IsAnyTariffName accepts both.
        /// </summary>
        public static string ActiveTariffObis = "1.0.0.2.2.255";
        public static string AlternativeActiveTariffObis = "0.0.0.2.2.255";
        public static string ActiveIdRateOfTariffObis = "0.0.96.14.0.255";

        public static string LDNObis = "0.0.42.0.0.255";

        public static string BaseMeterIdObis = "0.0.96.1.0.255";

        public static string MeterTypeObis = "0.0.96.1.2.255";

        #region Meter Serial Number

        /// <summary>
        /// Holds the same text as BaseMeterIdObis, so a comparison against either field matches the
        /// same input.
        /// </summary>
        public static string MeterSerialNumber = "0.0.96.1.0.255";

        #endregion

        /// <summary>
        /// The LR firmware version and signature codes are counted by IsMeterIdentifier, not by
        /// IsFirmwareIdentifier.
        /// </summary>
        public static string LRFirmwareVersionObis = "0.0.96.1.7.255";

        public static string LRFirmwareSignatureObis = "0.0.96.1.8.255";

        /// <summary>
        /// The firmware version, signature and identifier codes, in their standard, alternative and
        /// Nornelin forms, are the exact set IsFirmwareIdentifier accepts.
        /// </summary>
        public static string FirmwareVersionObis = "0.0.0.2.1.255";

        public static string FirmwareSignatureObis = "0.0.0.2.8.255";

        public static string FirmwareIdentifierObis = "0.0.0.2.0.255";

        public static string AlternativeFirmwareIdentifierObis = "1.0.0.2.0.255";

        public static string AlternativeLRFirmwareIdentifierObis = "0.1.0.2.0.255";

        public static string NornelinFirmwareVersionObis = "0.0.96.81.4.255";

        public static string NornelinFirmwareSignatureObis = "0.0.96.81.5.255";

        public static string NornelinFirmwareIdentifierObis = "0.0.96.81.11.255";

        public static string NornelinAssociationsList = "0.0.128.7.3.255";

        /// <summary>
        /// Listed in IsRawHexStringFormatObject, so IsDateTime also treats it as a date-time.
        /// </summary>
        public static string LastParametrizationDate = "0.0.96.2.1.255";

        public static string LastParametrizationUser = "0.0.96.2.128.255";

        public static string CurrentAssociationObis = "0.0.40.0.0.255";

        public static string NornelinMeterObjectsListObis = "0.0.128.7.0.255";

        public static string GPRSSetupObis = "0.0.25.4.0.255";

        public static string MeterResetObis = "0.0.128.2.0.255";

        /// <summary>
        /// These three error and alarm codes are the only ones IsActiveErrorsOrAlarmsRegister
        /// accepts.
        /// </summary>
        public static string ActiveAlarmsObis = "0.0.97.98.0.255";

        public static string ActiveLRErrorsObis = "0.0.97.97.9.255";

        public static string ActiveNLRErrorsObis = "0.0.97.97.0.255";

        public static string TurnOnOptoTransparencyObis = "0.0.128.6.0.255";

        public static string CurrentModemTypeObis = "0.0.128.6.7.255";

        public static string LastAcceptedCodeDescription = "0.0.19.132.1.255";

        #endregion

        #region Methods

        /// <summary>
        /// Unlike the fields above, these properties return a literal on every read and cannot be
        /// reassigned.
        /// </summary>
        public static string ClockObis
        {
            get { return "0.0.1.0.0.255"; }
        }
        public static string LocalTimeObis
        {
            get { return "0.0.0.9.1.255"; }
        }

        public static string LocalDateObis
        {
            get { return "0.0.0.9.2.255"; }
        }

        /// <summary>
        /// Accepted both by IsNornelinUnixTime and by IsUnixTime.
        /// </summary>
        public static string NornelinUnixTimeObis
        {
            get { return "0.0.1.1.128.255"; }
        }

        public static string UnixTimeObis
        {
            get { return "0.0.1.1.0.255"; }
        }

        /// <summary>
        /// Recognised by IsDateTime but not by IsTimeStamp.
        /// </summary>
        public static string ClosedBillingsPeriodClockObis
        {
            get { return "0.0.0.1.2.255";}
        }

        /// <summary>
        /// Template for GetSpecialDaysObis; IsHoliday ignores group e, so this code and
        /// SpecialDaysObisNo2 both match it.
        /// </summary>
        public static string SpecialDaysObis
        {
            get { return "0.0.11.0.0.255"; }
        }
        
        public static string SpecialDaysObisNo2
        {
            get { return "0.0.11.0.1.255"; }
        }

        /// <summary>
        /// Template for GetCalendarObis; IsCalendar ignores group e, so this code and
        /// CalendarObisNo2 both match it.
        /// </summary>
        public static string CalendarObis
        {
            get { return "0.0.13.0.0.255"; }
        }
        
        public static string CalendarObisNo2
        {
            get { return "0.0.13.0.1.255"; }
        }

        /// <summary>
        /// Template for GetPushObis, which numbers instances in group b rather than group e.
        /// </summary>
        public static string PushObis
        {
            get { return "0.0.25.9.0.255"; }
        }

        /// <summary>
        /// IsPushScheduler compares against this code only after forcing the caller's group b to 0.
        /// </summary>
        public static string PushSchedulerObis
        {
            get { return "0.0.15.0.4.255"; }
        }

        public static string LimiterObis
        {
            get { return "0.0.17.0.0.255"; }
        }

        public static string LedDiodeNumericFunctionModeObis
        {
            get { return "1.0.0.3.128.255"; }
        }

        public static string TokenGatewayObis
        {
            get { return "0.0.19.40.0.255"; }
        }

        /// <summary>
        /// Builds a new object on every call, so callers may change it freely; IsCurrentReadout
        /// compares against its ToString.
        /// </summary>
        public static CosemObisCode GetCurrentReadoutObisCode()
        {
            return new CosemObisCode("0.0.21.0.11.255");
        }

        /// <summary>
        /// bpNo is 1-based and is written to group e: bpNo 3 gives 0.0.98.1.2.255. In an unchecked
        /// context bpNo 0 wraps to e = 255.
        /// </summary>
        public static CosemObisCode GetBillingPeriodObisCode(byte bpNo)
        {
            var obisCode = new CosemObisCode(BillingPeriodObis);
            obisCode.e = (byte) (bpNo - 1);

            return obisCode;
        }

        /// <summary>
        /// Returns a new list each call; all three codes satisfy IsLoadProfile, and only the second
        /// satisfies IsTechnicalProfile.
        /// </summary>
        public static List<CosemObisCode> GetProfilesObisCodes()
        {
            return new List<CosemObisCode>() { new CosemObisCode("1.0.99.1.0.255"), new CosemObisCode("1.0.99.2.0.255"), new CosemObisCode("1.0.99.3.0.255") };
        }

        /// <summary>
        /// Returns a new list each call; the eight codes differ only in e (0 to 7), which
        /// IsEventsRegister does not check, so all of them match it.
        /// </summary>
        public static List<CosemObisCode> GetEventsRegistersObisCodes()
        {
            return new List<CosemObisCode>() {
            new CosemObisCode("0.0.99.98.0.255"),
            new CosemObisCode("0.0.99.98.1.255"),
            new CosemObisCode("0.0.99.98.2.255"),
            new CosemObisCode("0.0.99.98.3.255"),
            new CosemObisCode("0.0.99.98.4.255"),
            new CosemObisCode("0.0.99.98.5.255"),
            new CosemObisCode("0.0.99.98.6.255"),
            new CosemObisCode("0.0.99.98.7.255")
            };
        }

        /// <summary>
        /// Covers clock, Unix time and local time and date, but not the closed billing-period clock
        /// or the raw hex date objects that IsDateTime accepts. The Unix check here uses no
        /// archival conversion.
        /// </summary>
        public static bool IsTimeStamp(string obis)
        {
            if (obis == null)
                return false;

            if (IsClock(obis) || IsUnixTime(obis) || IsLocalTime(obis) || IsLocalDate(obis))
                return true;

            return false;
        }

        /// <summary>
        /// Plain ordinal string equality: no trimming or parsing, so extra spaces or leading zeros
        /// such as 0.0.01.0.0.255 do not match.
        /// </summary>
        public static bool IsClock(string obis)
        {
            if (obis == null)
                return false;

            if(obis == ClockObis)
                return true;

            return false;
        }

        /// <summary>
        /// The CosemObisCode overloads match only when ToString yields exactly the dotted text of
        /// the constant.
        /// </summary>
        public static bool IsLocalTime(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsLocalTime(obisCode.ToString());
        }

        public static bool IsLocalTime(string obis)
        {
            if (obis == null)
                return false;

            if(obis == LocalTimeObis)
                return true;

            return false;
        }

        public static bool IsLocalDate(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsLocalDate(obisCode.ToString());
        }

        public static bool IsLocalDate(string obis)
        {
            if (obis == null)
                return false;

            if (obis == LocalDateObis)
                return true;

            return false;
        }

        public static bool IsUnixTime(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsUnixTime(obisCode.ToString());
        }

        /// <summary>
        /// A one-argument call binds to this overload rather than the one with an optional
        /// parameter, because C# prefers the candidate that needs no default; archival conversion
        /// is therefore off.
        /// </summary>
        public static bool IsUnixTime(string obis)
        {
            return IsUnixTime(obis, false);
        }

        /// <summary>
        /// With acceptArchivalValues, group f is replaced by 255 first: 0.0.1.1.0.7 becomes
        /// 0.0.1.1.0.255 and returns true.
        /// </summary>
        public static bool IsUnixTime(string obis, bool acceptArchivalValues = false)
        {
            if (obis == null)
                return false;

            if(acceptArchivalValues)
                obis = ConvertArchivalObisToCurrentObis(obis);

            // Both the standard and the Nornelin Unix time codes count.
            if(obis == UnixTimeObis || obis == NornelinUnixTimeObis)
                return true;

            return false;
        }

        public static bool IsNornelinUnixTime(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsNornelinUnixTime(obisCode.ToString());
        }

        public static bool IsNornelinUnixTime(string obis)
        {
            return IsNornelinUnixTime(obis, false);
        }

        /// <summary>
        /// Accepts only the Nornelin code; archival conversion works as in IsUnixTime.
        /// </summary>
        public static bool IsNornelinUnixTime(string obis,bool acceptArchivalValues = false)
        {
            if (obis == null)
                return false;

            if (acceptArchivalValues)
                obis = ConvertArchivalObisToCurrentObis(obis);

            if (obis == NornelinUnixTimeObis)
                return true;

            return false;
        }

        public static bool IsClosedBillingsPeriodTime(string obis)
        {
            if (obis == null)
                return false;

            if (obis == ClosedBillingsPeriodClockObis)
                return true;

            return false;
        }

        /// <summary>
        /// Builds a fresh CosemObisCode on every call just to get its text for the comparison.
        /// </summary>
        public static bool IsCurrentReadout(string obis)
        {
            if (obis == null)
                return false;

            if (obis == GetCurrentReadoutObisCode().ToString())
                return true;

            return false;
        }

        /// <summary>
        /// Exact match on the second code of GetProfilesObisCodes only.
        /// </summary>
        public static bool IsTechnicalProfile(string obis)
        {
            if (obis == null)
                return false;

            if(obis == "1.0.99.2.0.255")
                return true;

            return false;
        }

        public static bool IsActiveTariffName(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;
            
            return IsActiveTariffName(obisCode.ToString());
        }

        public static bool IsActiveTariffName(string obis)
        {
            if (obis == null)
                return false;
            
            return (obis == ActiveTariffObis);
        }

        /// <summary>
        /// Drops the first character of both strings: 0.0.0.2.2.255 and 1.0.0.2.2.255 both become
        /// .0.0.2.2.255 and match, while 10.0.0.2.2.255 becomes 0.0.0.2.2.255 and does not. An
        /// empty string makes Substring(1) throw ArgumentOutOfRangeException.
        /// </summary>
        public static bool IsAnyTariffName(string obis)
        {
            if (obis == null)
                return false;

            return obis.Substring(1) == ActiveTariffObis.Substring(1);
        }

        public static bool IsLastAcceptedCodeDescription(string obis)
        {
            if (obis == null)
                return false;

            return (obis == LastAcceptedCodeDescription);
        }

        public static bool IsLastParametrizationUserId(string obis)
        {
            if (obis == null)
                return false;

            return (obis == LastParametrizationUser);
        }
        
        /// <summary>
        /// Exact list; the last entry ends in group f = 0 rather than 255, so only that exact form
        /// matches.
        /// </summary>
        public static bool IsMeterIdentifier(string obis)
        {
            if (obis == null)
                return false;

            return (
                (obis == BaseMeterIdObis) ||    //0.0.96.1.0.255                                        
                (obis == "0.0.96.1.1.255") ||   //OBIS do sterownika w FCDC                                  
                (obis == MeterTypeObis) ||      //0.0.96.1.2.255
                (obis == "0.0.96.1.3.255") ||   //Service code                                             
                (obis == "0.0.96.1.4.255") ||   //Production date                                           
                (obis == "0.0.96.1.5.255") ||   //Manufacturer name
                (obis == "0.0.96.1.6.255") ||   //Location information
                (obis == LRFirmwareVersionObis) ||//0.0.96.1.7.255
                (obis == LRFirmwareSignatureObis) ||//0.0.96.1.8.255
                (obis == "0.0.96.1.9.255") ||   //Value for identification of the current use of the device
                (obis == "0.0.96.1.10.255") ||  //Cycle count for device tampering
                (obis == "0.0.96.1.128.255") || //Meter serial number (first 8 characters of base ID - chars from 0 to 7)
                (obis == "0.0.128.7.1.255") ||  //Compilation_dates
                (obis == "0.0.129.0.0.0")       //VersionId
            );
        }

        /// <summary>
        /// Every code here also counts as a date-time in IsDateTime. The wM-Bus timestamps listed
        /// have b of 1 to 3, while IsCaptureWmbusDateTime accepts b of 1 to 4.
        /// </summary>
        public static bool IsRawHexStringFormatObject(string obis)
        {
            if (obis == null)
                return false;

            return (
                
                (obis == LastParametrizationDate) ||    //0.0.96.2.1.255
                (obis == "0.0.96.2.12.255") ||  //Date and time of ok parameterization                     
                (obis == "0.0.96.20.1.255") ||  //Date of opligraphy opening                                
                (obis == "0.0.96.20.6.255") ||  //Date of failed tampering attempt use detection            
                (obis == "0.0.96.20.16.255") || //Date of successful tampering opening                     
                (obis == "0.0.96.20.128.255") ||//TamperCaseOpenDate                                        
                (obis == "0.0.96.20.129.255") ||//TamperCaseLastEndDate                                     
                (obis == "0.0.96.20.130.255") ||//TamperCaseActiveObis                                      
                (obis == "0.0.24.1.129.255") || //Timestamp wM-Bus                                          
                (obis == "0.1.24.1.129.255") || //Timestamp wM-Bus channel 1                                
                (obis == "0.2.24.1.129.255") || //Timestamp wM-Bus channel 2                                
                (obis == "0.3.24.1.129.255")    //Timestamp wM-Bus channel 3                                
            );
        }

        public static bool IsDateTime(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsDateTime(obisCode.ToString());
        }
        
        /// <summary>
        /// Binds to this overload for one-argument calls, including the CosemObisCode overload and
        /// IsDateTimeInOctetString, so no archival conversion is applied there.
        /// </summary>
        public static bool IsDateTime(string obis)
        {
            return IsDateTime(obis, false);
        }

        /// <summary>
        /// Accepts the clock, the closed billing-period clock and the raw hex date objects, but not
        /// Unix time or local time and date, which IsTimeStamp covers.
        /// </summary>
        public static bool IsDateTime(string obis, bool acceptArchivalValues = false)
        {
            if (obis == null)
                return false;

            if (acceptArchivalValues)
                obis = ConvertArchivalObisToCurrentObis(obis);

            if (IsClock(obis))
                return true;

            if (IsClosedBillingsPeriodTime(obis))
                return true;

            if (IsRawHexStringFormatObject(obis))
                return true;

            return false;
        }

        /// <summary>
        /// Replaces the last group with 255 unless the text already ends in .255: 1.0.99.1.0.12
        /// becomes 1.0.99.1.0.255. The text needs at least one dot, since LastIndexOf returns -1
        /// otherwise and Substring throws; callers reject null first.
        /// </summary>
        private static string ConvertArchivalObisToCurrentObis(string obis)
        {
            if (!obis.EndsWith(".255"))
                obis = obis.Substring(0, obis.LastIndexOf('.')) + ".255";

            return obis;
        }

        public static bool IsFirmwareIdentifier(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsFirmwareIdentifier(obisCode.ToString());
        }

        public static bool IsFirmwareIdentifier(string obis)
        {
            if (obis == null)
                return false;

            // Both identifier and version/signature codes count, for the standard and the Nornelin
            // variants alike.
            return ((obis == FirmwareIdentifierObis) || 
                (obis == AlternativeFirmwareIdentifierObis) || 
                (obis == AlternativeLRFirmwareIdentifierObis) ||
                (obis == FirmwareVersionObis) || 
                (obis == FirmwareSignatureObis) || 
                (obis == NornelinFirmwareVersionObis) ||
                (obis == NornelinFirmwareSignatureObis) || 
                (obis == NornelinFirmwareIdentifierObis));
        }

        /// <summary>
        /// Parsing failures, from malformed text or any other exception in the constructor, become
        /// false. Group e is not checked, so every result of GetCalendarObis matches.
        /// </summary>
        public static bool IsCalendar(string obis)
        {
            try
            {
                CosemObisCode obisCode = new CosemObisCode(obis);

                if (obisCode.a == 0 && obisCode.b == 0 && obisCode.c == 13 && obisCode.d == 0 && obisCode.f == 255)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as IsCalendar with c = 11; every result of GetSpecialDaysObis matches.
        /// </summary>
        public static bool IsHoliday(string obis)
        {
            try
            {
                CosemObisCode obisCode = new CosemObisCode(obis);

                if (obisCode.a == 0 && obisCode.b == 0 && obisCode.c == 11 && obisCode.d == 0 && obisCode.f == 255)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsClock(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsClock(obisCode.ToString());
        }

        public static bool IsMeterIdentifier(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsMeterIdentifier(obisCode.ToString());
        }

        /// <summary>
        /// Unpacks the logical name, class id and attribute index of the capture object and passes
        /// them on; a null capture object gives false.
        /// </summary>
        public static bool IsDateTimeInOctetString(SimplifiedCaptureObject captureObject)
        {
            if (captureObject == null)
                return false;

            CosemObisCode obisCode = captureObject.LogicalName;
            var classId = captureObject.ClassId;
            var id = captureObject.AttributeIndex;
            return IsDateTimeInOctetString(obisCode, classId, id);
        }

        /// <summary>
        /// A null name gives false before any class check, even for class 8. Class 8 with attribute
        /// 2 is then accepted whatever the name; next come capture-time attributes as judged by
        /// CosemMemberHelper; last, Data-class objects whose name IsDateTime accepts.
        /// </summary>
        public static bool IsDateTimeInOctetString(CosemObisCode obisCode, int classId, int attributeId)
        {
            if (obisCode == null)
                return false;
            
            if (classId == 8 && attributeId == 2)
                return true;

            if (CosemMemberHelper.IsCaptureTimeAttribute((uint) classId, (uint) attributeId))
                return true;

            if (classId == (int)CosemClassInformations.CosemClassIds.Data && IsDateTime(obisCode))
                return true;

            return false;
        }

        public static bool IsLongIndex(CosemObisCode obisCode)
        {
            if(obisCode == null)
                return false;

            if (obisCode.a != 0 || obisCode.b != 0 || obisCode.c != 128 || obisCode.d != 1)
                return false;
            
            return true;
        }

        /// <summary>
        /// Checks the format before constructing, because unlike IsCalendar this path has no
        /// try/catch around the constructor.
        /// </summary>
        public static bool IsLongIndex(string obisCode)
        {
            if (obisCode == null)
                return false;

            if (!CosemObisCode.CheckIfIsCosemObisCode(obisCode))
                return false;

            return IsLongIndex(new CosemObisCode(obisCode));
        }

        public static bool IsProfileStatus(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            if (obisCode.a != 0 || obisCode.b != 0 || obisCode.c != 96 || obisCode.d != 10)
                return false;

            return true;
        }

        public static bool IsProfileStatus(string obisCode)
        {
            if (obisCode == null)
                return false;

            if (!CosemObisCode.CheckIfIsCosemObisCode(obisCode))
                return false;

            return IsProfileStatus(new CosemObisCode(obisCode));
        }

        /// <summary>
        /// Example: 0.0.98.2.5.255 passes, since d is 2 and e is unchecked; 0.0.98.1.0.0 fails on
        /// f.
        /// </summary>
        public static bool IsBillingsPeriod(string obis)
        {
            try
            {
                CosemObisCode obisCode = new CosemObisCode(obis);

                if (obisCode.a == 0 && obisCode.b == 0 && obisCode.c == 98)
                {
                    if (obisCode.d == 1 || obisCode.d == 2)
                    {
                        if (obisCode.f == 255)
                            return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only a, c and f are tested, so groups b, d and e vary freely: 1.3.99.7.1.255 passes.
        /// </summary>
        public static bool IsLoadProfile(string obis)
        {
            try
            {
                CosemObisCode obisCode = new CosemObisCode(obis);

                if (obisCode.a == 1 && obisCode.c == 99 && obisCode.f == 255)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Groups b and e are free: 0.5.99.98.12.255 passes.
        /// </summary>
        public static bool IsEventsRegister(string obis)
        {
            try
            {
                CosemObisCode obisCode = new CosemObisCode(obis);

                if (obisCode.a == 0 && obisCode.c == 99 && obisCode.d == 98 && obisCode.f == 255)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsActiveErrorsOrAlarmsRegister(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            return IsActiveErrorsOrAlarmsRegister(obisCode.ToString());

        }
        public static bool IsActiveErrorsOrAlarmsRegister(string obis)
        {
            if (obis == null)
                return false;

            if (obis == ActiveNLRErrorsObis)
                return true;

            if (obis == ActiveLRErrorsObis)
                return true;

            if (obis == ActiveAlarmsObis)
                return true;

            return false;
        }

        /// <summary>
        /// Works on a clone so the caller's object keeps its group b; with b forced to 0,
        /// 0.3.15.0.4.255 matches PushSchedulerObis and returns true.
        /// </summary>
        public static bool IsPushScheduler(CosemObisCode obisCode)
        {
            if (obisCode == null)
                return false;

            CosemObisCode channelZeroObis = obisCode.Clone();

            channelZeroObis.b = 0;

            return IsPushScheduler(channelZeroObis.ToString());
        }

        /// <summary>
        /// Private; outside callers reach it only through the CosemObisCode overload, which has
        /// already normalised group b.
        /// </summary>
        private static bool IsPushScheduler(string obis)
        {
            if (obis == null)
                return false;

            return (obis == PushSchedulerObis);
        }

        /// <summary>
        /// Only channels 1 to 4 in group b; 0.0.96.1.0.255 (BaseMeterIdObis) is not matched here.
        /// </summary>
        public static bool IsWmbusDeviceIdentifier(string obis)
        {
            if (obis == null)
                return false;

            return (obis == "0.1.96.1.0.255" || obis == "0.2.96.1.0.255" || obis == "0.3.96.1.0.255" || obis == "0.4.96.1.0.255");
        }

        /// <summary>
        /// Channels 1 to 4 in group b; 0.0.24.1.129.255 with b = 0 does not match.
        /// </summary>
        public static bool IsCaptureWmbusDateTime(string obis)
        {
            if (obis == null)
                return false;

            return (obis == "0.1.24.1.129.255" || obis == "0.2.24.1.129.255" || obis == "0.3.24.1.129.255" || obis == "0.4.24.1.129.255");
        }
        
        /// <summary>
        /// calendarNo is 1-based and goes to group e: 1 gives CalendarObis and 2 gives
        /// CalendarObisNo2; 0 wraps to e = 255 in an unchecked context.
        /// </summary>
        public static string GetCalendarObis(byte calendarNo)
        {
            return (new CosemObisCode(CalendarObis) { e = (byte)(calendarNo - 1) }).ToString();
        }

        /// <summary>
        /// pushNo goes to group b: 1 gives 0.0.25.9.0.255 and 3 gives 0.2.25.9.0.255.
        /// </summary>
        public static string GetPushObis(byte pushNo)
        {
            return (new CosemObisCode(PushObis) { b = (byte)(pushNo - 1) }).ToString();
        }

        /// <summary>
        /// limiterNo 2 gives 0.0.17.0.1.255.
        /// </summary>
        public static string GetLimiterObis(byte limiterNo)
        {
            return (new CosemObisCode(LimiterObis) { e = (byte)(limiterNo - 1) }).ToString();
        }

        /// <summary>
        /// calendarNo 2 gives 0.0.11.0.1.255, the text of SpecialDaysObisNo2.
        /// </summary>
        public static string GetSpecialDaysObis(byte calendarNo)
        {
            return (new CosemObisCode(SpecialDaysObis) { e = (byte)(calendarNo - 1) }).ToString();
        }

        /// <summary>
        /// String counterpart of GetBillingPeriodObisCode, with the same 1-based numbering in group
        /// e.
        /// </summary>
        public static string GetBillingPeriodObis(byte bpNo)
        {
            return (new CosemObisCode(BillingPeriodObis) { e = (byte)(bpNo - 1) }).ToString();
        }

        /// <summary>
        /// deviceIdNo 1 gives BaseMeterIdObis; 3 gives 0.0.96.1.2.255, the same text as
        /// MeterTypeObis.
        /// </summary>
        public static string GetDeviceIdentifierObis(byte deviceIdNo)
        {
            return (new CosemObisCode(BaseMeterIdObis) { e = (byte)(deviceIdNo - 1) }).ToString();
        }
        #endregion
    }
}
