/*
 * Shared constants used across the program: message texts, event and error codes, length limits,
 * year bounds, date patterns, the connection-string key and the log folder name. It also holds a
 * few culture and encoding objects that are built once when the type initializes; Converter uses
 * EncodingRUS for its text-to-byte conversions. The const members are copied into calling
 * assemblies at compile time, so changing one means rebuilding those callers, while the static
 * readonly members are read at run time. The private constructor keeps the class from being
 * instantiated.
 */
namespace Sydevia.ParkMaster.Common.Compat
{
	public sealed class CommonConst
	{
		public const string ErrorMessageKey = "ErrorMessage";

		public const string ReportFormError = "Ошибка формирования отчета";

		public const string NullValue = "(Отсутствует)";

		public const int AuditWriteFileError = 129;

		public const int AuditWriteSingleRecordError = 130;

		public const string SystemUserAbsentError = "Системный пользователь не найден/деактивирован в базе данных.";

		public const int SystemUserAbsentEventId = 10245;

		public const int ServiceStartError = 10250;

		public const string NotAuthorizedUser = "Пользователь не авторизован";

		public const int MaxSystemErrorLength = 65536;

		public const string Company = "Пример-Софт";

		public const string ProjectName = "ParkMaster";

		public const int EventLogMaxLength = 32768;

		public const int YearMin = 1900;

		public const int YearMaxDefault = 9999;

		public const string AccessDeniedError = "В доступе отказано.";

		public const string DefaultUserName = "Супервизор";

		public const string DatabaseTimeoutError = "Время ожидания ответа сервера БД истекло.";

		public const int DefaultCommandTimeout = 600;

		public const int UnlimitedCommandTimeout = 0;

		public const string GermanDateFormat = "yyyy-MM-dd";

		public const string GermanDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

		public const string RussianDateFormat = "dd.MM.yyyy";

		public const string RussianDateTimeFormat = "dd.MM.yyyy HH:mm:ss";

		public const string DbConnectionKeyName = "SqlCon";

		public const string LogDirectory = "Log";

		public const int FieldsForTraceSecondDimension = 3;

		public const char FileIdSeparatorAsChar = ',';

		/// <summary>
		/// Passing false ignores any user overrides of the ru-RU settings, so formatting does not
		/// vary between machines.
		/// </summary>
		public static readonly System.Globalization.CultureInfo CultureRUS = new System.Globalization.CultureInfo("ru-RU", false);

		public static readonly System.Globalization.CultureInfo CultureSystem = System.Globalization.CultureInfo.InvariantCulture;

		public static readonly System.Text.Encoding EncodingRUS = System.Text.Encoding.GetEncoding(1251);

		/// <summary>
		/// Same comma as FileIdSeparatorAsChar, but as a string, for APIs that take string
		/// separators.
		/// </summary>
		public static readonly string FileIdSeparator = ','.ToString();

		private CommonConst()
		{
		}
	}
}
