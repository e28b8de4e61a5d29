# Builds the program, the stand-ins in stubs/ and the tests into bin/.
BIN = bin
FLASH ?= flash.bin

all:
	xbuild /nologo /verbosity:quiet SoundLoader.csproj
	gcc -shared -fPIC -Wall -O2 -o $(BIN)/libW55UHidDriver.so stubs/W55UHidDriver.c
	gcc -shared -fPIC -Wall -O2 -o $(BIN)/libMelodyConverter.so stubs/MelodyConverter.c

test: all
	xbuild /nologo /verbosity:quiet tests/SoundLoader.Tests.csproj
	MONO_IOMAP=all xvfb-run -a nunit-console -nologo -noshadow -domain=None $(BIN)/SoundLoader.Tests.dll

# Starts the program on an emulated 1 MiB flash chip, erased, unless $(FLASH) is already there.
run: all
	test -f $(FLASH) || head -c 1048576 /dev/zero | tr '\0' '\377' > $(FLASH)
	W55U_FLASH=$(abspath $(FLASH)) MONO_IOMAP=all mono $(BIN)/SoundLoader.exe

.PHONY: all test run
