STUBS := $(CURDIR)/stubs/bin
NATIVE := $(STUBS)/libptymodem.so $(STUBS)/libkernel32.so

.PHONY: build test

build: $(NATIVE)
	dotnet build tests/BraneRio.Tests

# Native stand-ins: the serial port's modem lines on a pty, and kernel32's profile functions.
$(STUBS)/lib%.so: stubs/%.c
	mkdir -p $(STUBS)
	gcc -shared -fPIC -O2 -Wall -o $@ $< -ldl

test: build
	LD_PRELOAD=$(STUBS)/libptymodem.so LD_LIBRARY_PATH=$(STUBS) dotnet test tests/BraneRio.Tests --no-build
