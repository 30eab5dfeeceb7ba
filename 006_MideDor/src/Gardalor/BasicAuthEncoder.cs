// BasicAuthEncoder, as the 006 drivers name it (EncodeBasic(login, password), EncodeDigest(login, password, realm, nonce,
// method, uri, opaque)), is 003's AuthenticationHelper (ComputeBasicAuthToken/BuildDigestAuthorization).
global using BasicAuthEncoder = AuthenticationHelper;
