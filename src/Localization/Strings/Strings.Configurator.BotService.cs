using System.Net.Mime;


namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class BotService
        {
            public static partial class UserTable
            {
                /// <summary>
                /// Удалить
                /// </summary>
                public static string Delete => LocalizationManager.Instance.Translate("Configurator.BotService.UserTable.Delete");
            }

            /// <summary>
            /// " Регистрация
            /// </summary>
            public static class Registration
            {
                /// <summary>
                /// Сбросьте пароль аккаунта
                /// </summary>
                public static string ResetPassword => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.ResetPassword");
                /// <summary>
                /// Мы отправли код на ваш номер, логин к аккаунту сменили. Вы уже можете авторизоваться в аккаунте используя новые логин и пароль
                /// </summary>
                public static string HelpResetPassword => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.HelpResetPassword");
                /// <summary>
                /// " Код из СМС
                /// </summary>
                public static string On => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.On");
                /// <summary>
                /// " Отправить код
                /// </summary>
                public static string SendCode => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.SendCode");
                /// <summary>
                /// " Код доступа
                /// </summary>
                public static string Code => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.Code");
                /// <summary>
                /// Пароли не совпадают
                /// </summary>
                public static string PasswordDoNotMatch => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.PasswordDoNotMatch");
                /// <summary>
                /// " Подтвердите пароль
                /// </summary>
                public static string Confirm => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.Confirm");
                /// <summary>
                /// " Зайти с новым паролем
                /// </summary>
                public static string LoginWithNewPassord => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.LoginWithNewPassord");
                /// <summary>
                /// Подтвердите аккаунт
                /// </summary>
                public static string ConfirmAccount => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.ConfirmAccount");
                /// <summary>
                /// Отправить код
                /// </summary>
                public static string SendCodeForConfirm => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.SendCodeForConfirm");
                /// <summary>
                /// Код уже активен
                /// </summary>
                public static string CodeIsActive => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.CodeIsActive");
                /// <summary>
                /// Вы уже отправили код. Он ещё не просрочен, потому что с момента отправки не прошло ровно 3 минуты
                /// </summary>
                public static string CodeIsInactive => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.CodeIsInactive");
                /// <summary>
                /// Код отправлен. Проверьте поступление СМС и внесите туда указанный код
                /// </summary>
                public static string ConfirmCode => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.ConfirmCode");
                /// <summary>
                /// Отправить повторно
                /// </summary>
                public static string SendAgain => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.SendAgain");
                /// <summary>
                /// Регистрация пройдена
                /// </summary>
                public static string SuccessfulRegistration => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.SuccessfulRegistration");
                /// <summary>
                /// Проверка
                /// </summary>
                public static string Verification => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.Verification");
                /// <summary>
                /// Сохранить
                /// </summary>
                public static string Completion => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.Completion");
                /// <summary>
                /// Позже
                /// </summary>
                public static string CompletionLater => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.CompletionLater");
                /// <summary>
                /// Для регистрации необходимо подтвердить номер телефона
                /// </summary>
                public static string ForRegistration => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.ForRegistration");
                /// <summary>
                /// Зарегистрировать
                /// </summary>
                public static string Register => LocalizationManager.Instance.Translate("Configurator.BotService.Registration.Register");
            }

            /// <summary>
            /// " Результат проверки EMAIL адреса
            /// </summary>
            public static class EmailValidationResult
            {
                /// <summary>
                /// Валидный
                /// </summary>
                public static string Valid => LocalizationManager.Instance.Translate("Configurator.BotService.EmailValidationResult.Valid");
                /// <summary>
                /// Невалидный email адрес
                /// </summary>
                public static string NotCorrectEmail => LocalizationManager.Instance.Translate("Configurator.BotService.EmailValidationResult.NotCorrectEmail");
                /// <summary>
                /// Невалидный, email адрес уже зарегистрирован
                /// </summary>
                public static string EmailAlreadyRegistred => LocalizationManager.Instance.Translate("Configurator.BotService.EmailValidationResult.EmailAlreadyRegistred");
                /// <summary>
                /// Введены повторяющиеся email адреса
                /// </summary>
                public static string EnteredDuplicateEmails => LocalizationManager.Instance.Translate("Configurator.BotService.EmailValidationResult.EnteredDuplicateEmails");
            }

            /// <summary>
            /// " Ошибки ответов пользователю
            /// </summary>
            public static class ResponseError
            {
                /// <summary>
                /// Не удалось подключиться к серверу
                /// </summary>
                public static string ConnectionError => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.ConnectionError");
                /// <summary>
                /// Неизвестная ошибка
                /// </summary>
                public static string UnknownError => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.UnknownError");
                /// <summary>
                /// Неверные данные для входа
                /// </summary>
                public static string IncorrectCredentials => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.IncorrectCredentials");
                /// <summary>
                /// Ошибка сервера
                /// </summary>
                public static string ServerError => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.ServerError");
                /// <summary>
                /// Учетная запись не активна
                /// </summary>
                public static string LicenceParametersForbidden => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.LicenceParametersForbidden");
                /// <summary>
                /// Не удалось подключиться к серверу, повторите попытку позднее
                /// </summary>
                public static string CreateConfirmationLoginFailConnectionError => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.CreateConfirmationLoginFailConnectionError");
                /// <summary>
                /// Пользователя с такими данными не существует
                /// </summary>
                public static string CreateConfirmationLoginBadRequest => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.CreateConfirmationLoginBadRequest");
                /// <summary>
                /// Новый пароль соответствует старому
                /// </summary>
                public static string ChangePasswordNotModified => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.ChangePasswordNotModified");
                /// <summary>
                /// Не вышло использовать код для завершения регистрации
                /// </summary>
                public static string ValidateConfirmationCodeConditionsFailed => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.ValidateConfirmationCodeConditionsFailed");
                /// <summary>
                /// Введенный код не соответствует отправленному
                /// </summary>
                public static string ValidateConfirmationCodeBadRequest => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.ValidateConfirmationCodeBadRequest");
                /// <summary>
                /// Произошло изменение данных, повторите попытку
                /// </summary>
                public static string DataConflictMessage => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.DataConflictMessage");
                /// <summary>
                /// Недостаточно прав для редактирования данных
                /// </summary>
                public static string DataForbiddenMessage => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.DataForbiddenMessage");
                /// <summary>
                /// Не удалось найти данные по запросу
                /// </summary>
                public static string ResourceNotFoundMessege => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.ResourceNotFoundMessege");
                /// <summary>
                /// Данные совпадают
                /// </summary>
                public static string DataNotModifiedMessege => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.DataNotModifiedMessege");
                /// <summary>
                /// Ошибка обработки запроса
                /// </summary>
                public static string BadRequestMessage => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.BadRequestMessage");
                /// <summary>
                /// Невыполнение условий
                /// </summary>
                public static string ConditionFailedMessage => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.ConditionFailedMessage");
                /// <summary>
                /// Пользователь не найден
                /// </summary>
                public static string UpdateUserNotFound => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.UpdateUserNotFound");
                /// <summary>
                /// Вы не внесли изменений
                /// </summary>
                public static string UpdateUserNotModified => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.UpdateUserNotModified");
                /// <summary>
                /// Пользователь не найден
                /// </summary>
                public static string SendInviteNotFound => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.SendInviteNotFound");
                /// <summary>
                /// Пользователь из вашей лицензии
                /// </summary>
                public static string SendInviteForbidden => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.SendInviteForbidden");
                /// <summary>
                /// Отправить приглашение не удалось
                /// </summary>
                public static string SendInviteServerError => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.SendInviteServerError");
                /// <summary>
                /// Пользователь не найден
                /// </summary>
                public static string DeleteUserNotFound => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.DeleteUserNotFound");
                /// <summary>
                /// Код уже активен или отправка ранее была осуществлена менее 3 минут назад
                /// </summary>
                public static string CreateConfirmationCodeBadRequest => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.CreateConfirmationCodeBadRequest");
                /// <summary>
                /// Неверные данные для входа
                /// </summary>
                public static string AuthorizationFailed => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.AuthorizationFailed");
                /// <summary>
                /// Телефон или логин уже указан в системе
                /// </summary>
                public static string AccountRegistrationConflict => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.AccountRegistrationConflict");
                /// <summary>
                /// Были введены одинаковые телефон и логин
                /// </summary>
                public static string AccountRegistrationNotModified => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.AccountRegistrationNotModified");
                /// <summary>
                /// " * Что то пошло не так и список не загрузился
                /// </summary>
                public static string BotUsersListLoadingError => LocalizationManager.Instance.Translate("Configurator.BotService.ResponseError.BotUsersListLoadingError");
            }

            /// <summary>
            /// These accessors have no summary text, unlike the neighbouring groups. Each value
            /// comes from the translation table under the key
            /// "Configurator.BotService.MessengerState." followed by the member name.
            /// </summary>
            public static class MessengerState
            {
                /// <summary>
                /// The key is a literal and is not built from the property name. Renaming the
                /// property leaves the looked-up key unchanged, and editing the key breaks the link
                /// to the existing translation.
                /// </summary>
                public static string Authorized => LocalizationManager.Instance.Translate("Configurator.BotService.MessengerState.Authorized");
                /// <summary>
                /// Each read calls Translate again and nothing is cached here. After a language
                /// switch, the next read returns the text in the new language.
                /// </summary>
                public static string Inactive => LocalizationManager.Instance.Translate("Configurator.BotService.MessengerState.Inactive");
                /// <summary>
                /// The key shares the "Configurator.BotService" prefix with the nested classes
                /// above. Keep the prefix in step with the enclosing class path so the keys stay
                /// grouped.
                /// </summary>
                public static string NotAuthorized => LocalizationManager.Instance.Translate("Configurator.BotService.MessengerState.NotAuthorized");
            }
        }
    }
}
