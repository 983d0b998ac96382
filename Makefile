SHELL := /bin/bash
STUBS := $(CURDIR)/stubs/bin
EXAMPLE_TAGS := 1:300833B2DDD9014000000001:E2801105200074CF085B0A21 2:300833B2DDD9014000000002:E2801105200074CF085B0A22
NATIVE := $(STUBS)/libptymodem.so $(STUBS)/libkernel32.so

.PHONY: build test example

build: $(NATIVE)
	dotnet build tests/BraneRio.Tests
	dotnet build examples/ReaderExample

# Native stand-ins: the serial port's modem lines on a pty, and kernel32's profile functions.
$(STUBS)/lib%.so: stubs/%.c
	mkdir -p $(STUBS)
	gcc -shared -fPIC -O2 -Wall -o $@ $< -ldl

test: build
	LD_PRELOAD=$(STUBS)/libptymodem.so LD_LIBRARY_PATH=$(STUBS) dotnet test tests/BraneRio.Tests --no-build

# The example against the reader stand-in with two tags on 127.0.0.1.
example: build
	mono stubs/ReaderStandIn/bin/Debug/net48/ReaderStandIn.exe $(EXAMPLE_TAGS) & standin=$$!; \
	for i in $$(seq 100); do (echo > /dev/tcp/127.0.0.1/9090) 2>/dev/null && break; sleep 0.1; done; \
	mono examples/ReaderExample/bin/Debug/net48/ReaderExample.exe tcp://127.0.0.1; status=$$?; \
	kill $$standin; exit $$status
