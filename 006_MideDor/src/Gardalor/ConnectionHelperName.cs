// The drivers' name for 003's ConnectionParametersExtensions (the same members: GetIpAddress, GetCredential,
// IsSecureConnectionEnabled, GetChannelNumberThatStartsFromZero, ...), which they call in the static form.
global using ConnectionHelper = ConnectionParametersExtensions;
