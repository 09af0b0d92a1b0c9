#!/usr/bin/env bash
# Stand-in for the user's USB signing token: makes a self-signed RSA certificate with openssl and
# installs it with its private key into Mono's user store "My" (of $HOME). SignInvoice opens the
# store "my" and Mono's folder names are case-sensitive, so "my" is linked to "My".
# Usage: stubs/token/install-cert.sh [common name]   (prints the certificate's serial number)
set -euo pipefail
cn="${1:-CONG TY TNHH HOA DON MAU}"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
password=token
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -utf8 -subj "/CN=$cn/O=SignInvoice" \
    -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
openssl x509 -in "$work/cert.pem" -outform DER -out "$work/cert.cer"
# Mono reads only the older PKCS#12 encryption.
openssl pkcs12 -export -in "$work/cert.pem" -inkey "$work/key.pem" -out "$work/cert.pfx" -passout "pass:$password" \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c My "$work/cert.cer" >/dev/null
certmgr -importKey -c -p "$password" My "$work/cert.pfx" >/dev/null
mkdir -p "$HOME/.config/.mono/certs/My"
ln -sfn My "$HOME/.config/.mono/certs/my"
openssl x509 -in "$work/cert.pem" -noout -serial | cut -d= -f2
