// IntParser, as the 006 drivers name it (Contains/EqualsIgnoreCase/StartsWith(text, value): a camera reply tested for a
// word, ignoring case), is 003's StringMatcher, which does those tests.
global using IntParser = StringMatcher;
