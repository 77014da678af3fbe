using System;
using CosemAPI.InterfaceClasses;



namespace CosemAPI
{
    /// <summary>
    /// Abstarct class for creating a COSEM objects based on class ID and version number of COSEM interface.
    /// </summary>
    public abstract class CosemClassFactory
    {
		/// <summary>
		/// Field for storing object of a log class.
		/// </summary>
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(CosemClassFactory));

		/// <summary>
		/// Method for creating cosem class instance based on class id, class version and logical name of instance.
		/// </summary>
		/// <param name="classId">ID of a cosem class.</param>
		/// <param name="classVersion">Number of class cersion.</param>
		/// <param name="logicalName">Logical name of an instance.</param>
		public static CosemClass CreateCosemClass(uint classId, uint classVersion, CosemDlmsUtilities.CosemObisCode logicalName)
        {
			// Every failure is logged here and rethrown, so a call from SupportCosemClass logs the
			// same error twice.
			try
			{
				CosemClass ret;
				switch (classId)
				{
					case 1:
						ret = new IC1(logicalName, classVersion);
						break;
					case 8:
						ret = new IC8(logicalName, classVersion);
						break;
					case 112:
						ret = new IC112(logicalName, classVersion);
						break;
					case 115:
						ret = new IC115(logicalName, classVersion); 
						break;
					default: throw new NotImplementedException(string.Format(Properties.Messages.msgClassNotImplemented, classId));
				}
				return ret;
			}
			catch (Exception ex)
			{
				_logger.Error("CosemClassFactory.CreateCosemClass - Error occurred during creating cosem class.", ex);
				// A bare throw keeps the original stack trace and exception type, which
				// SupportCosemClass relies on to tell "not implemented" apart from other errors.
				throw;
			}
        }

		/// <summary>
		/// Method for creating cosem class instance based on class id, class version and empty logical name.
		/// </summary>
		/// <param name="classId">ID of a cosem class.</param>
		/// <param name="classVersion">Number of class cersion.</param>
		public static CosemClass CreateCosemClass(uint classId, uint classVersion)
		{
			// Lets callers create or probe a class without knowing a logical name.
			return CreateCosemClass(classId, classVersion, CosemDlmsUtilities.CosemObisCode.Empty);
		}

		/// <summary>
		/// Method for verifying if cosem class is supported.
		/// </summary>
		/// <param name="classId">ID of a cosem class.</param>
		/// <param name="classVersion">Number of class cersion.</param>
		public static bool SupportCosemClass(uint classId, uint classVersion)
		{
			try
			{
				// Support is tested by building a throwaway instance, so any constructor failure,
				// not only an unknown class ID, makes this return false.
				CreateCosemClass(classId, classVersion);
			}
			catch (NotImplementedException)
			{
				_logger.Error(string.Format("CosemClassFactory.SupportCosemClass - Cosem class IC={0} v.{1} is not supported.", classId, classVersion));
				return false;
			}
			catch (Exception ex)
			{
				_logger.Error(string.Format("CosemClassFactory.SupportCosemClass - Error occurred during verifying if cosem class IC={0} v.{1} is supported.", classId, classVersion), ex);
				return false;
			}
			return true;
		}
    }
}
