.PHONY: build test

build:
	dotnet build tests/BraneRio.Tests

test: build
	dotnet test tests/BraneRio.Tests --no-build
