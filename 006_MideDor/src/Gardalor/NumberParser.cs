// NumberParser, as other 006 drivers name the same helper (Contains/ContainsText(text, value)), is 003's StringMatcher.
global using NumberParser = StringMatcher;
